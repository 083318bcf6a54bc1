/*
 * Replaces the station's placeholder model with a water recycler instance on the root tile's
 * surface when placed, and destroys that instance when removed.
 */
using Controller.Map;
using Data;
using Framework;
using Lib.Recyclers;
using UnityEngine;
using Utils;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings.Tier3
{
    public class ViewWaterRecyclerStation : MonoBehaviour, ICallOnPlace, ICallOnRemove
    {
        [SerializeField]
        private GameObject model;

        private WaterRecycler _waterRecycler;
        private ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // Prevents a second recycler when PlaceBuilding runs again while one exists.
            if (!_waterRecycler)
            {
                _waterRecycler = Instantiate(PrefabHolder.Instance.recyclerPrefabs.waterRecyclerPrefab, MapController.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z).GetSurfacePosition(), Quaternion.identity);
                Destroy(model);
            }
        }

        public void RemoveBuilding()
        {
            if (_waterRecycler)
            {
                Destroy(_waterRecycler.gameObject);
                // Cleared so that a later placement creates a new recycler.
                _waterRecycler = null;
            }
        }
    }
}
