/*
 * Pins the building model at height 2.4 every frame. On a live placement, but not when loading, it
 * sends resource tornadoes to the building from a random subset of the forest tiles the model
 * reports.
 */
using Controller.Map;
using Framework;
using UnityEngine;
using Utils;
using View.Effects.TileAnims;
using View.Handlers;

namespace View.Buildings.Tier2
{
    public class ViewLakeVegetationator : MonoBehaviour, ICallOnPlace
    {
        ViewBuilding _viewBuilding;
        
        bool _isPlaced;
        
        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        void Update()
        {
            _viewBuilding.buildingModel.transform.SetY(2.4f);
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            if(!isLoadingFromSave)
                CreateLeaves();
        }

        void CreateLeaves()
        {
            foreach (var tile in ((Model.Buildings.Tier1.LakeVegetationator)_viewBuilding.UnderlyingBuilding).GetForestTiles())
            {
                // Each forest tile has a 30% chance, so about 3 of 10 tiles send resources; the
                // target is 2 units above this building.
                if (Random.value < 0.3)
                {
                    var tileGO = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z);
                    MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(tileGO.transform.position, transform.position.PlusY(2f));
                }
            }
        }
    }
}
