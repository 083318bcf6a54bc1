/*
 * On placement, scans the footprint tile by tile for the first tile that is in range of a solar
 * amplifier, receives sunlight and can burn. It then aims that amplifier's view at this building's
 * target point and the tile, and turns the tile to fire two seconds later. At most one tile is
 * ignited per placement; if no tile qualifies, nothing happens.
 */
using System.Collections;
using Controller.Map;
using Model;
using Model.Buildings;
using UnityEngine;
using View.Tiles.Gameplay;
using Utils;
using Model.Buildings.Nature;
using View.Effects.TileAnims;

namespace View.Buildings
{
    
    public class ViewDessicator : MonoBehaviour, ICallOnPlace
    {
        [SerializeField] private Transform solarAmplifierTarget;

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            var building = GetComponent<ViewBuilding>().UnderlyingBuilding;
            
            for (var x = 0; x < building.Footprint.x; x++)
            {
                for (var z = 0; z < building.Footprint.y; z++)
                {
                    var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(building.x+x, building.z+z);
                    var targetTile = MonoSingleton<MapController>.Instance.GetGameplayTile(building.x + x, building.z + z);
                    
                    // All three conditions must hold on the model tile; the matching gameplay tile
                    // is what gets aimed at and set on fire.
                    if (tile.GetBuildingOfTypeInRange(Type.SolarAmplifier) is { } solarAmplifier && tile.HasResource(Resource.Sunlight) && tile.type.CanBurn())
                    {
                        var solarTile = MonoSingleton<MapController>.Instance.GetGameplayTile(solarAmplifier.x, solarAmplifier.z);
                        MonoSingleton<MapController>.Instance.GetViewBuildingAt(solarTile).GetComponent<ViewSolarAmplifier>().TargetPosition(solarAmplifierTarget.position, targetTile);
                        StartCoroutine(DelayedFireRoutine(targetTile));
                        // Stops the scan, so later qualifying tiles are left alone.
                        return;
                    }
                }
            }
        }

        private IEnumerator DelayedFireRoutine(GameplayTile tile)
        {
            // The two-second wait lets the amplifier's aiming show before the tile catches fire.
            yield return new WaitForSeconds(2f);
            TileRules.ChangeTileToFire(tile);
        }
    }
}
