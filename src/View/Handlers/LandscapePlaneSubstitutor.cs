/*
 * Builds fixed grids of ground and water planes at startup, at three block sizes, all hidden at
 * first, and later swaps uniform blocks of landscape tiles for a single plane each. Start fills
 * six arrays through SetUpPlaneArray and InstantiatePlane. Run then starts one pass per size,
 * largest first, with the medium and small passes delayed by Unity's Invoke. Each pass walks every
 * block of MapController's tile grid; when all tiles in a block share a material and a height, it
 * hands them to that block's plane via ReplaceWithPlane or ReplaceWaterSurfaceWithPlane and shows
 * the plane with that material at that height.
 */
using System.Collections.Generic;
using Controller.Map;
using Lib.View;
using UnityEngine;
using Utils;
using View.Tiles.New.Landscape;
using Config;
using Framework;

namespace View.Handlers
{
    /// <summary>
    /// Singleton component whose six plane grids are created once in Start and reused by every
    /// later Run, so Run needs Start to have run first or the grids are still null.
    /// </summary>
    public class LandscapePlaneSubstitutor : MonoSingleton<LandscapePlaneSubstitutor>
    {
        /// <summary>
        /// Prefabs cloned once per grid cell: this one for ground planes, the next one for water
        /// surface planes.
        /// </summary>
        [SerializeField] private LandscapePlane planePrefab;
        [SerializeField] private LandscapePlane waterPlanePrefab;
        /// <summary>
        /// Scene parents that cloned planes are placed under, one per size and kind, picked in
        /// SetUpPlaneArray.
        /// </summary>
        [SerializeField] private Transform largePlaneParent;
        [SerializeField] private Transform medPlaneParent;
        [SerializeField] private Transform smallPlaneParent;
        [SerializeField] private Transform waterSurfaceLargeParent;
        [SerializeField] private Transform waterSurfaceMedParent;
        [SerializeField] private Transform waterSurfaceSmallParent;

        /// <summary>
        /// Land plane grids indexed [blockX, blockY]; cell (i, j) covers tiles i*size to
        /// i*size+size-1 on x and j*size to j*size+size-1 on y, for the matching size constant.
        /// </summary>
        private LandscapePlane[,] _largePlanes;
        private LandscapePlane[,] _medPlanes;
        private LandscapePlane[,] _smallPlanes;

        /// <summary>
        /// Water surface counterparts of the grids above, indexed the same way.
        /// </summary>
        private LandscapePlane[,] _largeWaterPlanes;
        private LandscapePlane[,] _medWaterPlanes;
        private LandscapePlane[,] _smallWaterPlanes;

        /// <summary>
        /// Block edge lengths in tiles. With a map size of 64 these give grids of 8x8, 16x16 and
        /// 32x32 planes; if the map size is not a multiple of a size, the leftover edge tiles fall
        /// outside every block of that size because of integer division.
        /// </summary>
        private const int LargePlaneSize = 8;
        private const int MedPlaneSize = 4;
        private const int SmallPlaneSize = 2;
        
        /// <summary>
        /// Land grids are allocated and filled first, then water. Every plane starts inactive, so
        /// nothing shows until a Run pass activates it.
        /// </summary>
        private void Start()
        {
            SetUpPlaneArray(LargePlaneSize, false);
            SetUpPlaneArray(MedPlaneSize, false);
            SetUpPlaneArray(SmallPlaneSize, false);

            SetUpPlaneArray(LargePlaneSize, true);
            SetUpPlaneArray(MedPlaneSize, true);
            SetUpPlaneArray(SmallPlaneSize, true);
        }

        /// <summary>
        /// Allocates the grid that matches size and water, then clones one plane per cell into it.
        /// Only the three size constants are matched; any other size leaves parent null and
        /// allocates no array.
        /// </summary>
        private void SetUpPlaneArray(int size, bool water)
        {
            // Blocks per side, by integer division.
            var arraySize = GameConstants.MapSize / size;

            Transform parent = null;

            switch (size)
            {
                case LargePlaneSize:
                {
                    if (!water)
                    {
                        _largePlanes = new LandscapePlane[arraySize, arraySize];
                        parent = largePlaneParent;
                    }
                    else
                    {
                        _largeWaterPlanes = new LandscapePlane[arraySize, arraySize];
                        parent = waterSurfaceLargeParent;
                    }
                    break;
                }
                case MedPlaneSize:
                {
                    if (!water)
                    {
                        _medPlanes = new LandscapePlane[arraySize, arraySize];
                        parent = medPlaneParent;
                    }
                    else
                    {
                        _medWaterPlanes = new LandscapePlane[arraySize, arraySize];
                        parent = waterSurfaceMedParent;
                    }
                    break;
                }
                case SmallPlaneSize:
                {
                    if (!water)
                    {
                        _smallPlanes = new LandscapePlane[arraySize, arraySize];
                        parent = smallPlaneParent;
                    }
                    else
                    {
                        _smallWaterPlanes = new LandscapePlane[arraySize, arraySize];
                        parent = waterSurfaceSmallParent;
                    }
                    break;
                }
            }

            // The array must already be assigned above, because InstantiatePlane stores into the
            // field chosen by the same size and water switch.
            for (var i = 0; i < arraySize; i++)
            {
                for (var j = 0; j < arraySize; j++)
                {
                    InstantiatePlane(i, j, size, parent, water);
                }
            }
        }

        /// <summary>
        /// Clones the ground or water prefab for block (x, y), scales it by size with SetScale,
        /// stores it in the grid chosen by size and water, and names it for the hierarchy.
        /// </summary>
        private void InstantiatePlane(int x, int y, int size, Transform parent, bool water)
        {
            // For size 8 and x = 1 the plane's x is 1*8 + 4 - 1 = 11; z follows the same rule from
            // y. Height starts at 0 and is set later by CheckPlanes or CheckPlanesWater.
            var plane = Instantiate(water ? waterPlanePrefab : planePrefab,
                new Vector3(x * size + size / 2f - 1, 0, y * size + size / 2f - 1), Quaternion.identity, parent);
            plane.transform.SetScale(size);

            switch (size)
            {
                case LargePlaneSize:
                {
                    if (!water)
                    {
                        _largePlanes[x, y] = plane;
                        plane.name = "Large Plane";
                    }
                    else
                    {
                        _largeWaterPlanes[x, y] = plane;
                        plane.name = "Large Water Plane";
                    }
                    break;
                }
                case MedPlaneSize:
                {
                    if (!water)
                    {
                        _medPlanes[x, y] = plane;
                        plane.name = "Med Plane";
                    }
                    else
                    {
                        _medWaterPlanes[x, y] = plane;
                        plane.name = "Med Water Plane";
                    }
                    break;
                }
                case SmallPlaneSize:
                {
                    if (!water)
                    {
                        _smallPlanes[x, y] = plane;
                        plane.name = "Small Plane";
                    }
                    else
                    {
                        _smallWaterPlanes[x, y] = plane;
                        plane.name = "Small Water Plane";
                    }
                    break;
                }
            }

            // Stays hidden until a check pass finds a matching block for it.
            plane.gameObject.SetActive(false);
        }

        /// <summary>
        /// Starts a full substitution pass. Pending medium or small passes from an earlier call are
        /// cancelled first, so several calls within a second leave one scheduled pass of each size
        /// rather than a stack of them. Large runs at once, medium after 0.5 s and small after 1 s,
        /// so each later pass sees the landPlane and waterPlane flags as the earlier passes left
        /// them.
        /// </summary>
        public void Run()
        {
            if (IsInvoking("RecalcMedPlanes"))
            {
                CancelInvoke("RecalcMedPlanes");
            }
            if (IsInvoking("RecalcSmallPlanes"))
            {
                CancelInvoke("RecalcSmallPlanes");
            }

            RecalcLargePlanes();
            // Invoke finds these methods by their string names, so renaming RecalcMedPlanes or
            // RecalcSmallPlanes breaks the schedule without a compile error.
            Invoke("RecalcMedPlanes", 0.5f);
            Invoke("RecalcSmallPlanes", 1f);
        }

        

        /// <summary>
        /// Each Recalc method runs the ground pass and then the water pass for one block size.
        /// </summary>
        private void RecalcLargePlanes()
        {
            CheckPlanes(LargePlaneSize, ref _largePlanes);
            CheckPlanesWater(LargePlaneSize, ref _largeWaterPlanes);
        }

        private void RecalcMedPlanes()
        {
            CheckPlanes(MedPlaneSize, ref _medPlanes);
            CheckPlanesWater(MedPlaneSize, ref _medWaterPlanes);
        }
        
        private void RecalcSmallPlanes()
        {
            CheckPlanes(SmallPlaneSize, ref _smallPlanes);
            CheckPlanesWater(SmallPlaneSize, ref _smallWaterPlanes);
        }

        /// <summary>
        /// Tests every block of the given size and, when all its tiles match, hands them to that
        /// block's plane and shows it.
        /// </summary>
        private void CheckPlanes(int size, ref LandscapePlane[,] planes)
        {
            var mapController = MapController.Instance;

            var planeArray = GameConstants.MapSize / size;

            for (var planeX = 0; planeX < planeArray; planeX++)
            {
                for (var planeY = 0; planeY < planeArray; planeY++)
                {
                    var completedTiles = new List<LandscapeTile>();

                    // The block's lowest-index tile is the reference that every tile in the block,
                    // itself included, is compared against.
                    var baseTile = mapController.GetLandscapeTile(planeX * size, planeY * size);

                    // A block whose reference tile is not a plain quad, or already has a
                    // landPlane, is skipped without its other tiles being checked.
                    if (baseTile.isPlainQuad && !baseTile.landPlane)
                    {
                        var baseTileMeshes =
                            baseTile.GetComponentInChildren<TileMeshes>(); //Trusting here that we only have plain quads

                        // Without the reference meshes there is no material or height to compare
                        // against, so the block is left as it is.
                        if (baseTileMeshes == null)
                        {
                            continue;
                        }

                        var completePlane = true;

                        // Scans size x size tiles, and the first tile that fails stops both loops.
                        // For size 4, a matching block collects 16 tiles, including the reference
                        // tile.
                        for (var x = 0; x < size; x++)
                        {
                            for (var y = 0; y < size; y++)
                            {
                                var tile = mapController.GetLandscapeTile(planeX * size + x, planeY * size + y);
                                var tileMeshes = tile.GetComponentInChildren<TileMeshes>();

                                // A tile matches when it has TileMeshes, is a plain quad with no
                                // landPlane, uses the same ground material, and has its ground
                                // within 0.01 world units of the reference ground height.
                                if (tileMeshes && tile.isPlainQuad && tile.landPlane == false &&
                                    tileMeshes.groundMaterial == baseTileMeshes.groundMaterial &&
                                    Mathf.Abs(tileMeshes.ground.transform.position.y -
                                              baseTileMeshes.ground.transform.position.y) <= 0.01f)
                                {
                                    completedTiles.Add(tile);
                                }
                                else
                                {
                                    completePlane = false;
                                    break;
                                }
                            }

                            if (!completePlane)
                                break;
                        }

                        // Here completedTiles holds all size*size tiles, so the loop below runs at
                        // least once and the null and -100 starting values are always replaced.
                        if (completePlane)
                        {
                            // The list is rebuilt rather than appended to, so it names only the
                            // tiles handed over in this pass.
                            planes[planeX, planeY].tilesBeingOptimised = new List<LandscapeTile>();
                            Material groundMat = null;
                            var groundY = -100f;
                            foreach (var baseLandscapeTile in completedTiles)
                            {
                                planes[planeX, planeY].tilesBeingOptimised.Add(baseLandscapeTile);
                                groundMat = baseTileMeshes.groundMaterial;
                                groundY = baseTileMeshes.ground.transform.position.y;
                                // Each tile is given the plane that now stands in for it.
                                baseLandscapeTile.ReplaceWithPlane(planes[planeX, planeY]);
                            }

                            planes[planeX, planeY].gameObject.SetActive(true);
                            // sharedMaterial assigns the reference tile's material itself rather
                            // than a per-renderer copy.
                            planes[planeX, planeY].GetComponent<Renderer>().sharedMaterial = groundMat;

                            // Moves the plane to the reference ground height, since planes were
                            // created at height 0.
                            planes[planeX, planeY].transform.SetY(groundY);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Water counterpart of CheckPlanes: the same block walk and matching, applied to
        /// waterSurface meshes, waterMaterial and the waterPlane flag.
        /// </summary>
        private void CheckPlanesWater(int size, ref LandscapePlane[,] planes)
        {
            var mapController = MapController.Instance;

            var planeArray = GameConstants.MapSize / size;

            for (var planeX = 0; planeX < planeArray; planeX++)
            {
                for (var planeY = 0; planeY < planeArray; planeY++)
                {
                    var completedTiles = new List<LandscapeTile>();

                    var baseTile = mapController.GetLandscapeTile(planeX * size, planeY * size);

                    // Unlike the ground pass, the reference tile need not be a plain quad; only an
                    // existing waterPlane rules the block out here.
                    if (!baseTile.waterPlane)
                    {
                        var baseTileMeshes =
                            baseTile.GetComponentInChildren<TileMeshes>(); //Trusting here that we only have plain quads

                        // Blocks whose reference tile has no water surface are skipped.
                        if (baseTileMeshes == null || baseTileMeshes.waterSurface == null)
                        {
                            continue;
                        }

                        var completePlane = true;

                        for (var x = 0; x < size; x++)
                        {
                            for (var y = 0; y < size; y++)
                            {
                                var tile = mapController.GetLandscapeTile(planeX * size + x, planeY * size + y);
                                var tileMeshes = tile.GetComponentInChildren<TileMeshes>();
                                
                                // Each tile needs its own water surface, the reference's water
                                // material, a surface height within 0.01 of the reference surface,
                                // and no waterPlane.
                                if (tileMeshes && !tile.waterPlane && tileMeshes.waterSurface != null &&
                                    tileMeshes.waterMaterial == baseTileMeshes.waterMaterial &&
                                    Mathf.Abs(tileMeshes.waterSurface.transform.position.y -
                                              baseTileMeshes.waterSurface.transform.position.y) <= 0.01f)
                                {
                                    completedTiles.Add(tile);
                                }
                                else
                                {
                                    completePlane = false;
                                    break;
                                }
                            }

                            if (!completePlane)
                                break;
                        }

                        if (completePlane)
                        {
                            planes[planeX, planeY].tilesBeingOptimised = new List<LandscapeTile>();
                            Material waterMat = null;
                            var waterY = -100f;
                            foreach (var baseLandscapeTile in completedTiles)
                            {
                                planes[planeX, planeY].tilesBeingOptimised.Add(baseLandscapeTile);
                                waterMat = baseTileMeshes.waterMaterial;
                                waterY = baseTileMeshes.waterSurface.transform
                                    .position.y;
                                baseLandscapeTile.ReplaceWaterSurfaceWithPlane(planes[planeX, planeY]);
                            }

                            planes[planeX, planeY].gameObject.SetActive(true);
                            planes[planeX, planeY].GetComponent<Renderer>().sharedMaterial = waterMat;
                            
                            // Places the plane at the shared water surface height.
                            planes[planeX, planeY].transform.SetY(waterY);
                        }
                    }
                }
            }
        }
    }
}
