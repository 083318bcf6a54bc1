/*
 * On placement, shows the deciduous tree model only when the root tile's oldType is
 * DeciduousForest, and hides it otherwise.
 */
using UnityEngine;

namespace View.Buildings.Tier2
{
    public class ViewBeehive : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private GameObject deciduousForestTree;

        ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            var underlyingTile = _viewBuilding.GetRootTile.UnderlyingTile;

            deciduousForestTree.SetActive(underlyingTile.oldType == Model.Type.DeciduousForest);
        }
    }
}
