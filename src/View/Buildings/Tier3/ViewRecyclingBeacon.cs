/*
 * A placement-only marker: on place it finds the building on the tile under its own rounded
 * position, tells that building's ViewMonorailPylon to refresh its beacon, then destroys its own
 * object.
 */
using Controller.Map;
using Utils;
using Model;
using UnityEngine;
using ViewBuilding = View.Buildings.ViewBuilding;
using ViewMonorailPylon = View.Buildings.ViewMonorailPylon;

namespace View.Buildings.Tier3
{
    public class ViewRecyclingBeacon : MonoBehaviour, ICallOnPlace
    {
        private ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            var rootTile = MapController.Instance.GetGameplayTile(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z));
            var parentBuilding = MapController.Instance.GetViewBuildingAt(rootTile);
            // Expects the building found on that tile to carry a ViewMonorailPylon.
            parentBuilding.GetComponent<ViewMonorailPylon>().UpdateBeacon();
            Destroy(gameObject);
        }
    }
}
