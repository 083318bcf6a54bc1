/*
 * Builds and owns the visual mesh for one landscape vertex, the point where up to four cells meet.
 * Awake creates the Vert and finds the TransitionTileConstructor on the same object, so
 * RecalculateVisuals must run after it. RecalculateVisuals spawns a single flat quad when all four
 * cells look alike, or asks the constructor for a transition mesh. It then adds concrete layers,
 * collapses the result and notifies the mesh combiner. The plane replacement methods hide the
 * ground or water surface of the built mesh once a shared plane covers it.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Framework;
using Lib.View;
using Model;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using View.Tiles.Landscape;
using Cell = View.Tiles.Gameplay.Cell;
using Image = UnityEngine.UI.Image;

namespace View.Tiles.New.Landscape
{
    public class LandscapeTile : MonoBehaviour
    {
        [SerializeField] TileMeshes basicQuadPrefab;

        // Plane to avoid double rendering if not yet updated
        public LandscapePlane landPlane, waterPlane;

        /// <summary>
        /// Reports the type of the first TileMeshes under the current visuals. Outside play mode,
        /// or before visuals exist, it falls back to Empty.
        /// </summary>
        public LandscapeType LandscapeType => Application.isPlaying && _visuals != null &&
                                               _visuals.GetComponentInChildren<TileMeshes>()
            ? _visuals.GetComponentInChildren<TileMeshes>().landscapeType
            : LandscapeType.Empty;

        public Vert Vert;

        GameObject _visuals;
        public GameObject Visuals => _visuals;

        TransitionTileConstructor _transitionTileConstructor;

        /// <summary>
        /// True after RecalculateVisuals took the single-quad path, false after the transition
        /// path.
        /// </summary>
        public bool isPlainQuad;

        void Awake()
        {
            // Vert keeps a reference back to this tile, and TransitionTileConstructor reads the
            // vertex through this field.
            Vert = new Vert(transform.position, this);
            _transitionTileConstructor = GetComponent<TransitionTileConstructor>();
        }

        public void RecalculateVisuals(bool useGameplayTile)
        {
            // Old visuals are destroyed first. Unity's Destroy takes effect at frame end, so the
            // old and new children briefly coexist.
            foreach (Transform child in transform) Destroy(child.gameObject);
            bool allThesame = true;
            // The first surrounding cell is the reference that every other cell is compared with.
            // An empty cell map would throw here.
            Cell tile = Vert.surroundingCells.Values.ToList()[0];

            Type type = useGameplayTile ? tile.GameplayTile.type : tile.Tile.type;
            int height = useGameplayTile ? tile.GameplayTile.height : tile.Tile.height;
            foreach (Cell item in Vert.surroundingCells.Values)
            {
                // A cell matches when it shares visual attributes and compared height with the
                // reference, using gameplay tiles or underlying tiles according to the flag. The
                // first mismatch ends the scan.
                if ((useGameplayTile &&
                     (TileMaterialHelper.Instance.ShareVisualAttributes(item.GameplayTile, tile.GameplayTile) &&
                      TypeGroundHeightOffsetConfig.CompareGameplayTileHeights(item.GameplayTile, tile.GameplayTile))) ||
                    (!useGameplayTile && (TileMaterialHelper.Instance.ShareVisualAttributes(item.Tile, tile.Tile) &&
                                          TypeGroundHeightOffsetConfig.CompareTileHeights(item.Tile, tile.Tile))))
                {
                    continue;
                }

                allThesame = false;
                break;
            }

            // A plain quad also needs exactly four cells, so a map-edge vertex with fewer cells
            // takes the transition path even when its cells are uniform.
            if (allThesame && Vert.surroundingCells.Values.Count == 4)
            {
                SpawnQuad(type, height, tile);
                isPlainQuad = true;
            }
            else
            {
                _visuals = _transitionTileConstructor.ConstructMesh(useGameplayTile,
                    MonoSingleton<GameController>.Instance.Region);
                isPlainQuad = false;
            }


            // Concrete is layered on top of whichever mesh was built and is parented under
            // _visuals.
            bool anyConcreted = false;
            foreach (Cell cell in Vert.surroundingCells.Values)
            {
                if (cell.Tile.HasConcreteHeight())
                {
                    anyConcreted = true;
                }
            }

            if (anyConcreted)
            {
                _transitionTileConstructor.ConstructConcreteMesh(_visuals.transform);
            }

            // Collapse layers of GO into 1 GO
            _visuals.GetComponent<LandscapeTileSharedVisuals>().CollapseMeshesIntoOneGO();

            // Both paths put a LandscapeTileSharedVisuals on the root of _visuals, which the
            // collapse call above relies on. The combiner is told only after the final mesh
            // exists.
            MonoSingleton<MeshCombiningHandler>.Instance.UpdateMeshesAt(this);
        }

        /// <summary>
        /// The landscape type always comes from the gameplay tile, even when the caller used
        /// underlying tiles. Passing zero pieces and zero coordinates keeps Init's cliff-removal
        /// branch, which needs more than one piece, from running.
        /// </summary>
        void SpawnQuad(Type type, int height, Cell c)
        {
            // Instantiate a quad
            TileMeshes tileQuad = Instantiate(basicQuadPrefab, transform);

            // Calc landscape type
            tileQuad.landscapeType = c.GameplayTile.Convert();

            LandscapeTileSharedVisuals vis = tileQuad.gameObject.AddComponent<LandscapeTileSharedVisuals>();

            // Do the thingamajing
            tileQuad.Init(type, height, c, 0, 0, Vector2Int.zero, new[] {tileQuad.landscapeType}, vis);
            _visuals = tileQuad.gameObject;
            
            // Shadows or no
            TurnOnQuadShadowsIfRequired(_visuals.GetComponentInChildren<Renderer>());
        }

        /// <summary>
        /// Uses the height of the cell at key (0,0) as the reference, so that key must exist when
        /// any cells do. Shadow casting turns on as soon as any cell around any connected vertex
        /// has a different height. Shadows are never turned off here, so otherwise the renderer
        /// keeps its prefab setting.
        /// </summary>
        public void TurnOnQuadShadowsIfRequired(Renderer r)
        {
            if (Vert.surroundingCells.Count < 1)
            {
                return;
            }

            int height = Vert.surroundingCells[new Vector2Int(0, 0)].GameplayTile.height;
            foreach (Vert c in Vert.connectedVerts.Values)
            {
                foreach (Cell cell in c.surroundingCells.Values)
                {
                    if (cell.GameplayTile.height != height)
                    {
                        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first TileMeshes child found is affected; the plane itself is just stored.
        /// </summary>
        public void ReplaceWithPlane(LandscapePlane landscapePlane)
        {
            landPlane = landscapePlane;
            GetComponentInChildren<TileMeshes>().ground.SetActive(false);
        }

        public void ReplaceWaterSurfaceWithPlane(LandscapePlane landscapePlane)
        {
            waterPlane = landscapePlane;
            GetComponentInChildren<TileMeshes>().waterSurface.SetActive(false);
        }

        /// <summary>
        /// Draws only in play mode with the map controller in debug mode: red lines go to connected
        /// vertices and blue lines to the surrounding gameplay tiles.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying) return;
            if (!MonoSingleton<MapController>.Instance) return;
            if (!MonoSingleton<MapController>.Instance.debugMode) return;

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, 0.1f);
            foreach (KeyValuePair<Vector2Int, Vert> vert in Vert.connectedVerts)
            {
                Gizmos.DrawLine(transform.position, vert.Value.position);
            }

            Gizmos.color = Color.blue;
            foreach (KeyValuePair<Vector2Int, Cell> cell in Vert.surroundingCells)
            {
                Gizmos.DrawLine(transform.position, cell.Value.GameplayTile.transform.position);
            }
        }
    }
}
