/*
 * Orients a wildlife bridge model from its four grid neighbours, both when placed and when its
 * tile changes. A neighbour counts only if it exists and is buildable land. The tile's oldType
 * chooses between a flat bridge, which joins neighbours at its own height, and a raised ramp,
 * which joins neighbours one level higher. The first matching pattern sets the model's world
 * rotation; if none matches, the rotation stays as it was.
 */
using Controller.Map;
using Framework;
using Model;
using Model.Buildings.Tier3;
using UnityEngine;
using Utils;
using ViewBuilding = View.Buildings.ViewBuilding;

namespace View.Buildings.Tier3
{
    using Tiles.Gameplay;

    public class ViewWildlifeBridge : MonoBehaviour, Interfaces.IUpdateTileOnChange, ICallOnPlace
    {
        private ViewBuilding _viewBuilding;

        void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
        }

        public void UpdateOnTileChange(GameplayTile tile)
        {
            // Reads the model tile at the changed gameplay tile's coordinates; a null result
            // leaves the model untouched.
            UpdateBridgeDirection(MapController.Instance.MapState.GetTile(tile.X, tile.Z));
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            UpdateBridgeDirection(MapController.Instance.MapState.GetTile(_viewBuilding.X, _viewBuilding.Z));
        }

        private void UpdateBridgeDirection(Tile tile)
        {
            if (tile == null)
            {
                return;
            }
            
            var posY = tile.GetNeighbourInDir(0, 1);
            var negY = tile.GetNeighbourInDir(0, -1);
            var negX = tile.GetNeighbourInDir(-1, 0);
            var posX = tile.GetNeighbourInDir(1, 0);

            var posYActive = posY != null && Model.TypeExtensions.IsBuildableLand(posY.type);
            var negYActive = negY != null && Model.TypeExtensions.IsBuildableLand(negY.type);
            var negXActive = negX != null && Model.TypeExtensions.IsBuildableLand(negX.type);
            var posXActive = posX != null && Model.TypeExtensions.IsBuildableLand(posX.type);

            var modelTransform = _viewBuilding.buildingModel.transform;
            // Checked before the ramp case, so an oldType allowed for both is treated as a bridge.
            if (WildlifeBridge.IsAllowedTypeForBridge(tile.oldType))
            {
                var posYMatchesHeight = posYActive && posY.height == tile.height;
                var negYMatchesHeight = negYActive && negY.height == tile.height;
                var negXMatchesHeight = negXActive && negX.height == tile.height;
                var posXMatchesHeight = posXActive && posX.height == tile.height;
                
                // Bridges sit at the tile origin; a ramp lifts the model by 0.3 instead.
                modelTransform.localPosition = Vector3.zero;

                // Checks run in order and the first match wins, so matching neighbours on both X
                // sides beat any Y match.
                if (negXMatchesHeight && posXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(0f, 90f, 0f);
                    return;
                }
            
                // Adjacent pairs make a diagonal: +Y with +X, or -Y with -X, turn the model -45
                // degrees.
                if ((posYMatchesHeight && posXMatchesHeight) || (negYMatchesHeight && negXMatchesHeight))
                {
                    modelTransform.rotation = Quaternion.Euler(0f, -45f, 0f);
                    return;
                }
            
                if ((posYMatchesHeight && negXMatchesHeight) || (negYMatchesHeight &&  posXMatchesHeight))
                {
                    modelTransform.rotation = Quaternion.Euler(0f, 45f, 0f);
                    return;
                }   
            
                // A straight run along Y keeps the default rotation.
                if (posYMatchesHeight && negYMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.identity;
                    return;
                }
            }
            else if (WildlifeBridge.IsAllowedTypeForRamp(tile.oldType))
            {
                // Example: on a height-2 tile, only neighbours of height 3 count.
                var rampHeight = tile.height + 1;
                
                var posYMatchesHeight = posYActive && posY.height == rampHeight;
                var negYMatchesHeight = negYActive && negY.height == rampHeight;
                var negXMatchesHeight = negXActive && negX.height == rampHeight;
                var posXMatchesHeight = posXActive && posX.height == rampHeight;
                modelTransform.localPosition = Vector3.up * 0.3f;
                
                // The X tilt follows the Y-side neighbour when one matches, and otherwise the X
                // side: toward +Y or +X it is -45, toward -Y or -X it is 45.
                if (posYMatchesHeight && posXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(-45f, 45f, 0f);
                    return;
                }
                if (posYMatchesHeight && negXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(-45f, -45f, 0f);
                    return;
                }
                if (negYMatchesHeight && posXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(45f, -45f, 0f);
                    return;
                }
            
                if (posYMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(-45f, 0f, 0f);
                    return;
                }
                if (posXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(-45f, 90f, 0f);
                    return;
                }
                // The -Y with -X corner is tested only after the single +Y and +X cases fail.
                if (negYMatchesHeight && negXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(45f, 45f, 0f);
                    return;
                }
                if (negXMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(45f, 90f, 0f);
                    return;
                }
                // Reached only when no +Y, +X or -X neighbour matches.
                if (negYMatchesHeight)
                {
                    modelTransform.rotation = Quaternion.Euler(45f, 0f, 0f);
                }
            }
        }
    }
}
