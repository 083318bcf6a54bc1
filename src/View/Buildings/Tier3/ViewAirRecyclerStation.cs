/*
 * On placement, spawns one air recycler and removes the placeholder model. In the CoastalCity and
 * IslandCity missions the recycler goes at the map centre; in other missions it goes on the
 * building's own tile.
 */
using Config;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.Recyclers;
using UnityEngine;
using Utils;

namespace View.Buildings.Tier3
{
    public class ViewAirRecyclerStation : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private GameObject model;
        private AirRecycler _airRecycler;
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            // The null check means repeated placement calls, including loads from save, spawn only
            // one recycler; isLoadingFromSave is not read.
            if (!_airRecycler)
            {
                // MapSize/2 is integer division, so an odd size rounds down, e.g. 65 gives 32.
                var tile = (MonoSingleton<GameController>.Instance.Mission is Model.Mission.CoastalCity or Model.Mission.IslandCity) ?  MonoSingleton<MapController>.Instance.GetGameplayTile(GameConstants.MapSize/2,
                    GameConstants.MapSize/2) :
                    MonoSingleton<MapController>.Instance.GetGameplayTile(_viewBuilding.X, _viewBuilding.Z);
                _airRecycler = Instantiate(PrefabHolder.Instance.recyclerPrefabs.airRecyclerPrefab,
                    tile.GetSurfacePosition(),
                    Quaternion.identity);
                Destroy(model);
            }
        }
    }
}
