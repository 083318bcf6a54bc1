/*
 * Decides which pipe hub pieces are visible and how they are rotated, based on the hub model's
 * links to other hubs and on whether an adjacent tile holds river or wetlands. Awake shows only
 * the hub piece. Tile changes run a hover update that only switches the hub and pump. Placement,
 * tile sync and neighbouring hubs being placed or removed run UpdatePlacedAppearance, which picks
 * a case and may call EnableCorrectConnectorAndRotation to show a straight or corner connector. On
 * a placement that is not a save load, listed hubs are refreshed and a coroutine syncs the new
 * pipe tiles one after another, then outward step by step.
 */
using System;
using System.Collections;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model;
using Model.Buildings.Tier1;
using SoundManager;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Handlers;
using View.Tiles;
using View.Tiles.Gameplay;

namespace View.Buildings.Tier1
{
    public class ViewPipeHub : MonoBehaviour, ICallOnPlace, ICallOnRemove,
        Interfaces.IUpdateTileOnChange, Interfaces.IUpdateOnTileSync
    {
        [SerializeField]
        private GameObject hub;
        [SerializeField]
        private GameObject straight;
        [SerializeField]
        private GameObject corner;
        [SerializeField]
        private GameObject greebleA;
        [SerializeField]
        private GameObject greebleB;
        [SerializeField]
        private GameObject greebleC;
        [SerializeField]
        private GameObject overRing;
        [SerializeField]
        private GameObject pump;
        [FormerlySerializedAs("pipeStraightAPrefab")]
        [SerializeField]
        private GameObject connectionPipePrefab;

        /// <summary>
        /// Found in Awake. Its UnderlyingBuilding is cast to PipeHub in several methods, so the
        /// sibling ViewBuilding must hold a PipeHub.
        /// </summary>
        private ViewBuilding _viewBuilding;

        private void Awake()
        {
            _viewBuilding = GetComponent<ViewBuilding>();
            hub.SetActive(true);
            straight.SetActive(false);
            corner.SetActive(false);
        }

        /// <summary>
        /// Only switches the hub and pump. Straight and corner pieces keep whatever state they
        /// already had.
        /// </summary>
        private void UpdateHoverAppearance(GameplayTile gameplayTile)
        {
            var riverNeighbour = HasRiverNeighbour(gameplayTile);
            if (riverNeighbour != null)
            {
                hub.SetActive(true);
                pump.SetActive(true);
                // Turns the pump toward the river tile. For example, a neighbour delta of (-1, 0)
                // gives 90 degrees.
                pump.transform.localRotation = Quaternion.Euler(0, GetAngleFromDirectionDeltas(riverNeighbour.Value.deltaX, riverNeighbour.Value.deltaZ), 0);
            }
            else
            {
                pump.SetActive(false);
                hub.SetActive(true);
            }
        }

        private void UpdatePlacedAppearance()
        {
            print($"Update placed appearance for {_viewBuilding}");
            PipeHub pipeHub = (PipeHub)_viewBuilding.UnderlyingBuilding;
		
            var riverNeighbour = HasRiverNeighbour(_viewBuilding.GetRootTile);
            // Everything except the hub is reset first, so that only the pieces of the chosen case
            // end up visible.
            straight.SetActive(false);
            corner.SetActive(false);
            pump.SetActive(false);

            if (riverNeighbour != null && pipeHub.connectedHubs.Count == 0)
            {
                // A river next to the hub with no links shows the hub with a pump beside it.
                print("Case 1");
                hub.SetActive(true);
                pump.SetActive(true);
                pump.transform.localRotation = Quaternion.Euler(0, GetAngleFromDirectionDeltas(riverNeighbour.Value.deltaX, riverNeighbour.Value.deltaZ), 0);
            }
            else if (riverNeighbour != null && pipeHub.connectedHubs.Count == 1)
            {
                // A river plus exactly one link hides the hub. A connector then joins the river
                // side to the linked side.
                print("Case 2");
                hub.SetActive(false);
                pump.SetActive(true);
                pump.transform.localRotation = Quaternion.Euler(0, GetAngleFromDirectionDeltas(riverNeighbour.Value.deltaX, riverNeighbour.Value.deltaZ), 0);

                // There is only one element, so the enumeration order of connectedHubs does not
                // matter.
                PipeHub secondPipeHub = pipeHub.connectedHubs.ToArray()[0];
                //Connection direction
                int linkDeltaX = Mathf.RoundToInt(pipeHub.x - secondPipeHub.x);
                // Sign reduces the offset to -1, 0 or 1. For example, this hub at x 5 and the
                // other at x 9 gives -4, which becomes -1. The vector is this hub's position minus
                // the other hub's.
                if (linkDeltaX != 0) linkDeltaX = Mathf.RoundToInt(Mathf.Sign(linkDeltaX));
                int linkDeltaZ = Mathf.RoundToInt(pipeHub.z - secondPipeHub.z);
                if (linkDeltaZ != 0) linkDeltaZ = Mathf.RoundToInt(Mathf.Sign(linkDeltaZ));
                Vector2Int connectToFirstDeltaVector = new Vector2Int(linkDeltaX, linkDeltaZ);

                // The river delta is passed negated, while the link vector is this hub minus the
                // other. Both then go through the same straight and corner matching.
                EnableCorrectConnectorAndRotation(
                    new Vector2Int(-riverNeighbour.Value.deltaX, -riverNeighbour.Value.deltaZ),
                    connectToFirstDeltaVector
                );
            }
            else if (pipeHub.connectedHubs.Count == 1)
            {
                // One link and no river shows just the hub, with no connector.
                print("Case 3");
                hub.SetActive(true);
            }
            else if (pipeHub.connectedHubs.Count == 2)
            {
                // Two links always land here, even when a river is adjacent, because the river
                // cases above need a link count of 0 or 1.
                print("Case 4");
                hub.SetActive(false);
                // Order does not matter here: every straight and corner test below accepts the two
                // directions in either order.
                PipeHub[] connectedPipes = pipeHub.connectedHubs.ToArray();

                PipeHub firstPipeHub = connectedPipes[0];
                //Connection direction
                int linkDeltaX = Mathf.RoundToInt(pipeHub.x - firstPipeHub.x);
                if (linkDeltaX != 0) linkDeltaX = Mathf.RoundToInt(Mathf.Sign(linkDeltaX));
                int linkDeltaZ = Mathf.RoundToInt(pipeHub.z - firstPipeHub.z);
                if (linkDeltaZ != 0) linkDeltaZ = Mathf.RoundToInt(Mathf.Sign(linkDeltaZ));
                Vector2Int connectToFirstDeltaVector = new Vector2Int(linkDeltaX, linkDeltaZ);

                PipeHub secondPipeHub = connectedPipes[1];
                //Second connection direction
                int linkDeltaX2 = Mathf.RoundToInt(pipeHub.x - secondPipeHub.x);
                if (linkDeltaX2 != 0) linkDeltaX2 = Mathf.RoundToInt(Mathf.Sign(linkDeltaX2));
                int linkDeltaZ2 = Mathf.RoundToInt(pipeHub.z - secondPipeHub.z);
                if (linkDeltaZ2 != 0) linkDeltaZ2 = Mathf.RoundToInt(Mathf.Sign(linkDeltaZ2));
                Vector2Int connectToSecondDeltaVector = new Vector2Int(linkDeltaX2, linkDeltaZ2);

                EnableCorrectConnectorAndRotation(connectToFirstDeltaVector, connectToSecondDeltaVector);
            }
            else
            {
                //Faulty location, could not find a case. Defaulting just to the hub.
                Debug.LogError("Could not find a case for the pipe hub visuals, defaulting to hub");
                // Reached with no links and no river, or with three or more links. In those cases
                // only the hub shows.
                hub.SetActive(true);
            }
        }

        /// <summary>
        /// Straight when both vectors are equal, or share x 0 or y 0. Rotation is 0 when both x are
        /// 0, otherwise 90; for example, (1,0) and (-1,0) give a straight at 90. Corners:
        /// (0,1)+(1,0) gives 0, (0,-1)+(1,0) gives 90, (0,-1)+(-1,0) gives 180, (0,1)+(-1,0) gives
        /// 270. Any other pair, such as a diagonal, shows the hub. This method never hides the hub
        /// itself, so callers hide it beforehand.
        /// </summary>
        private void EnableCorrectConnectorAndRotation(Vector2Int aDir, Vector2Int bDir) 
        {
            print($"Enable correct connector and rotation {aDir} | {bDir}");

            //Straight
            if (aDir.x == bDir.x && aDir.y == bDir.y || (aDir.x == 0 && bDir.x == 0) || (aDir.y == 0 && bDir.y == 0))
            {
                straight.SetActive(true);
                straight.transform.localRotation = Quaternion.Euler(0, (aDir.x == 0 && bDir.x == 0) ? 0 : 90, 0);
                print("enable straight");
            }
            //Corner
            else if ((aDir.x == 0 && aDir.y == 1 && bDir.x == 1 && bDir.y == 0) || (aDir.x == 1 && aDir.y == 0 && bDir.x == 0 && bDir.y == 1))
            {
                corner.SetActive(true);
                corner.transform.localRotation = Quaternion.Euler(0, 0, 0);
            }
            else if ((aDir.x == 0 && aDir.y == -1 && bDir.x == 1 && bDir.y == 0) || (aDir.x == 1 && aDir.y == 0 && bDir.x == 0 && bDir.y == -1))
            {
                corner.SetActive(true);
                corner.transform.localRotation = Quaternion.Euler(0, 90, 0);
            }
            else if ((aDir.x == 0 && aDir.y == -1 && bDir.x == -1 && bDir.y == 0) || (aDir.x == -1 && aDir.y == 0 && bDir.x == 0 && bDir.y == -1))
            {
                corner.SetActive(true);
                corner.transform.localRotation = Quaternion.Euler(0, 180, 0);
            }
            else if ((aDir.x == 0 && aDir.y == 1 && bDir.x == -1 && bDir.y == 0) || (aDir.x == -1 && aDir.y == 0 && bDir.x == 0 && bDir.y == 1))
            {
                corner.SetActive(true);
                corner.transform.localRotation = Quaternion.Euler(0, 270, 0);
            }
            else
            {
                Debug.LogError("Could not find a corner, defaulting to hub");
                hub.SetActive(true);
            }
        }

        /// <summary>
        /// Returns the neighbour data of the first adjacent tile that is a River or Wetlands tile, if any.
        /// </summary>
        private TileNeighbourData? HasRiverNeighbour(GameplayTile gameplayTile)
        {
            // Returns the first match in the order the tile gives its four neighbours. The result
            // is null when none matches.
            var neighbours = gameplayTile.GetFourAdjNeighbourTiles();
            foreach (TileNeighbourData neighbour in neighbours)
            {
                if (neighbour.neighbour.UnderlyingTile.type.ContainsRiverOrWetlands())
                    return neighbour;
            }

            return null;
        }

        private void ClearModel()
        {
            foreach (Transform child in _viewBuilding.buildingModel.transform)
                Destroy(child.gameObject);
        }

        private bool HasConnectionInDir(int dX, int dZ, ref PipeHub pipeHub)
        {
            bool hasConnection = false;
            if (pipeHub.connectedHubs == null) return false;
            foreach (PipeHub b in pipeHub.connectedHubs)
            {
                Vector2Int direction = new Vector2Int(b.x - pipeHub.x, b.z - pipeHub.z);
                direction.Clamp(new Vector2Int(-1, -1), new Vector2Int(1, 1));
                hasConnection = hasConnection || (direction.x == dX && direction.y == dZ);
            }

            return hasConnection;
        }

        /// <summary>
        /// Maps a unit delta to a yaw angle for the pump. Any other delta, including (0,-1), yields
        /// 0.
        /// </summary>
        private float GetAngleFromDirectionDeltas(int dX, int dZ)
        {
            if (dX == -1 && dZ == 0)
                return 90;
            if (dX == 0 && dZ == 1)
                return 180;
            if (dX == 0 && dZ == -1)
                return 0;
            if (dX == 1 && dZ == 0)
                return 270;
            return 0;
        }

        public void PlaceBuilding(bool isLoadingFromSave)
        {
            PipeHub pipeHub = (PipeHub)_viewBuilding.UnderlyingBuilding;

            // Runs before the early return, so the hub's own visuals are set even while loading
            // from a save.
            UpdatePlacedAppearance();

            if (pipeHub?.PipeHubsToUpdate == null || isLoadingFromSave) return;

            // The model lists tiles, not views. Each tile's view is looked up, and buildings
            // without a ViewPipeHub are skipped.
            foreach (Model.Tile paneHubCoord in pipeHub.PipeHubsToUpdate)
            {
                GameplayTile gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(paneHubCoord.x, paneHubCoord.z);
                ViewPipeHub viewPipeHub = MonoSingleton<MapController>.Instance.GetViewBuildingAt(gameplayTile)?.GetComponent<ViewPipeHub>();
                if (viewPipeHub != null)
                    viewPipeHub.UpdatePlacedAppearance();
            }

            // The coroutine runs on this component, so it stops if this object is destroyed or
            // deactivated.
            StartCoroutine(CreatePipesToNextHub());
        }

        private IEnumerator CreatePipesToNextHub()
        {
            PipeHub pipeHub = (PipeHub)_viewBuilding.UnderlyingBuilding;
            if (pipeHub.ToAnimatePipesIn != null && pipeHub.ToAnimatePipesIn.Count != 0)
            {
                //Drop them in place
                foreach (var comingPipeTile in pipeHub.ToAnimatePipesIn)
                {
                    // Each listed pipe tile is synced 0.1 s apart, with dust at half the connector
                    // prefab's height above the tile and a sound.
                    MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(comingPipeTile.x, comingPipeTile.z));
                    GameplayTile comingPipeGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x, comingPipeTile.z);
                    MonoSingleton<ParticleEffectsHandler>.Instance.PlayDustPoof(
                        comingPipeGameplayTile.transform.position + new Vector3(0,connectionPipePrefab.transform.localScale.y/2f,0),
                        (int)particleMaterialIndexes.pavement
                    );
                    ScriptableObjectSingleton<AudioHolder>.Instance.littariumFenceSound.Play(comingPipeGameplayTile.transform.position);
                    yield return new WaitForSeconds(0.1f);
                }

                
                yield return new WaitForSeconds(0.3f);


                //Grow it until we hit the next hub
                for (int range = 0; range <= pipeHub.Range; range++)
                {
                    foreach (var comingPipeTile in pipeHub.ToAnimatePipesIn)
                    {
                        GameplayTile comingPipeGameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x, comingPipeTile.z);
                        if (comingPipeGameplayTile != null)
                        {
                            Vector2Int dir = new Vector2Int(0, range);
                            if (comingPipeGameplayTile.UnderlyingTile.isPipe == 1)
                                dir = new Vector2Int(range, 0);

                            // These checks stop syncs for coordinates that have no gameplay tile,
                            // such as those past the map edge.
                            if (MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x + dir.x, comingPipeTile.z + dir.y)!=null)
                            {
                                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(comingPipeTile.x + dir.x, comingPipeTile.z + dir.y));
                            }
                            if (MonoSingleton<MapController>.Instance.GetGameplayTile(comingPipeTile.x - dir.x, comingPipeTile.z - dir.y) != null)
                            {
                                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(comingPipeTile.x - dir.x, comingPipeTile.z - dir.y));
                            }
                        }
                    }

                    yield return new WaitForSeconds(0.15f);
                }
            }
        }

        public void RemoveBuilding()
        {
            PipeHub pipeHub = (PipeHub)_viewBuilding.UnderlyingBuilding;
            foreach (PipeHub connectedHub in pipeHub.connectedHubs)
            {
                // Each linked hub redraws from its own model links.
                MonoSingleton<MapController>.Instance.GetViewBuilding(connectedHub).GetComponent<ViewPipeHub>().UpdatePlacedAppearance();
            }
        }

        public void UpdateOnTileChange(GameplayTile gameplayTile)
        {
            // The passed tile is ignored; the hover update always uses this building's root tile.
            UpdateHoverAppearance(_viewBuilding.GetRootTile);
        }

        public void UpdateOnTileSync(GameplayTile gameplayTile)
        {
            print($"Sync pipe hub at {_viewBuilding}".Cyan().Bold());
            // A sync runs the full placed-appearance update, not the hover one.
            UpdatePlacedAppearance();
        }
    }
}
