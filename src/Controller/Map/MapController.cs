/*
 * Builds and keeps the on-screen map in step with the model held in MapState. It lays a square
 * grid of gameplay tiles over the map cells and a grid of landscape tiles, one larger per side, at
 * the cell corners, then links cells and corners to each other. It also creates a view building
 * for each model building. Start runs these steps in a fixed order over several frames and sets
 * Initialized at the end; several methods do nothing until that flag is set. Afterwards,
 * SyncGameplayTile and SyncBuildings copy model changes onto the view, and the placement, lookup
 * and height helpers read the same grids and the tile-to-building dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BitCode;
using Config;
using Data;
using Framework;
using Global;
using Lib;
using Lib.Powers;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.State;
using UnityEngine;
using Utils;
using View;
using View.Buildings;
using View.Buildings.Tier1;
using View.Buildings.Tier2;
using View.Buildings.Tier3;
using View.Buildings.Interfaces;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using Random = System.Random;

namespace Controller.Map
{
    /// <summary>
    /// Single scene instance that owns both tile grids, the tile-to-view-building dictionary, a
    /// lazily rebuilt skyscraper cache, the placement restriction set and the set of monorail
    /// vehicles.
    /// </summary>
    public class MapController : MonoSingleton<MapController>
    {
        /// <summary>
        /// Read through GameController on every access, so it always reflects whatever game state
        /// is current rather than a copy taken at startup.
        /// </summary>
        public MapState MapState => GameController.Instance.GameState.mapState;
        /// <summary>
        /// Main grid width and height, both set to MapState.size; the flat index x * _w + z only
        /// works because the two are equal.
        /// </summary>
        private int _w;
        private int _h;
        /// <summary>
        /// Offset grid dimensions, one more than the main grid, because an N by N block of cells
        /// has N + 1 corners along each side.
        /// </summary>
        private int _wO;
        private int _hO;

        [SerializeField] private GameplayTile gameplayTilePrefab;
        [SerializeField] private LandscapeTile landscapeTilePrefab;
        [SerializeField] private Transform mainGridParent;
        [SerializeField] private Transform offsetGridParent;
        [SerializeField] public Transform waterParent;
        public bool debugMode;
        private GameplayTile[] _mainGrid;
        private LandscapeTile[] _offsetGrid;
        
        /// <summary>
        /// Holds one entry per footprint tile, all pointing at the same view building; removals set
        /// entries to null instead of deleting keys, and PurgeNullBuildings drops them later.
        /// </summary>
        private Dictionary<GameplayTile, ViewBuilding> _viewBuildings;

        /// <summary>
        /// When null, placement is unrestricted; when set, a building must cover at least one tile
        /// from this set.
        /// </summary>
        private HashSet<Tile> _restrictedTileSet;
        /// <summary>
        /// Cache that starts null and is rebuilt on demand by GetSkyscrapers; it is reset to null
        /// whenever a skyscraper is activated or any building is removed.
        /// </summary>
        private HashSet<ViewSkyscraper> _skyscrapers;

        private HashSet<MonorailVehicle> _monorailVehicles;

        /// <summary>
        /// Coroutine that yields one frame between setup steps so the work spreads across frames
        /// and the loading bar can redraw; progress adds up to 0.4 in total. The order matters:
        /// tiles must exist before linking, links before visuals, and the dictionary before loaded
        /// buildings are placed.
        /// </summary>
        private IEnumerator Start()
        {
            // Waits a frame before reading MapState.size, which sets the sizes of both grids.
            yield return null;
            _w = MapState.size;
            _h = MapState.size;
            _wO = MapState.size + 1;
            _hO = MapState.size + 1;
            
            yield return null;
            InitializedMainGrid();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);
            
            yield return null;
            InitializedOffsetGrid();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);
            
            yield return null;
            // LinkVerts reads cells from the main grid, so both grids must already be filled.
            LinkVerts();
            LinkCells();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);
            
            yield return null;
            SetStartingVisuals();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);
            
            yield return null;
            // Runs while Initialized is still false, so RemoveExistingViewBuildingAtBuildingCoords
            // returns at once during loading and saved buildings are not checked against each
            // other.
            InitializeBuildings();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.05f);

            yield return null;
            InitializeMisc();
            GlobalCanvas.Instance.AddLoadingBarProgress(0.15f);


            yield return null;
            // Pending buildings are placed through GameController, as in normal play. The list is
            // then replaced with an empty one so the same entries are not placed again on a later
            // load.
            if (MapState.buildingsToInstantiateOnLoad != null)
            {
                foreach (var b in MapState.buildingsToInstantiateOnLoad)
                {
                   // A size of -1 marks entries that use the factory overload without a size
                   // argument.
                   var building = b.size == -1 ? BuildingFactory.CreateBuilding(b.type, b.x, b.z) : BuildingFactory.CreateBuilding(b.type, b.x, b.z, b.size);
                   GameController.Instance.PlaceBuilding(building, false, false, false, building.Cost);
                }
                MapState.buildingsToInstantiateOnLoad = new List<MapState.BuildingInstantiationData>();
            }
            
            
            yield return null;
            // Set last; PurgeNullBuildings and RemoveExistingViewBuildingAtBuildingCoords do
            // nothing until now.
            Initialized = true;
        }


        /// <summary>
        /// Counts dictionary values, so a building is counted once for each footprint tile it
        /// covers; a 2x2 building of a listed type adds 4.
        /// </summary>
        public int BuildingsOfTypeCount(params Model.Type[] buildingTypes)
        {
            PurgeNullBuildings();
            // The null test also drops view buildings Unity has destroyed, because
            // UnityEngine.Object overloads ==.
            return _viewBuildings.Values.Where(vb => vb != null && buildingTypes.Contains(vb.type)).ToList().Count;
        }
        public HashSet<ViewBuilding> Buildings => BuildingsPrivate();
        /// <summary>
        /// Turning the values into a HashSet collapses the repeated per-tile entries, so each
        /// multi-tile building appears once.
        /// </summary>
        private HashSet<ViewBuilding> BuildingsPrivate()
        {
            PurgeNullBuildings();
            if (_viewBuildings == null)
            {
                return new HashSet<ViewBuilding>();
            }
            return _viewBuildings.Values.Where(vb => vb != null).ToHashSet();
        }
        public HashSet<ViewBuilding> RequiredBuildingsBeforeLiftoff => RequiredBuildingsBeforeLiftoffPrivate();
        private HashSet<ViewBuilding> RequiredBuildingsBeforeLiftoffPrivate()
        {
            PurgeNullBuildings();
            return _viewBuildings.Values.Where(vb => vb != null && vb.type.MustBeRemovedBeforeLiftoff()).ToHashSet();
        }
        /// <summary>
        /// Deletes keys whose value is null or a destroyed Unity object; keys are collected first
        /// because a Dictionary cannot be changed while it is being enumerated.
        /// </summary>
        private void PurgeNullBuildings()
        {
            var removeElements = new List<GameplayTile>();
            if (!Initialized) return;
            foreach (var kvp in _viewBuildings)
            {
                if (kvp.Value == null) removeElements.Add(kvp.Key);
            }
            foreach (var gT in removeElements)
            {
                _viewBuildings.Remove(gT);
            }
        }
        
        public HashSet<ViewSkyscraper> Skyscrapers => GetSkyscrapers();
        /// <summary>
        /// Removes any view building already under the footprint (only for buildings flagged
        /// addToBuildingsArray), creates the prefab at the root tile's height and parented to that
        /// tile, attaches the model, then hands over to ActivateBuilding.
        /// </summary>
        public ViewBuilding InstantiateBuilding(Building building, bool isLoadingFromSave, bool playPlacementEffects, bool isUndo = false)
        {
            var tile = MapState.GetTile(building.x, building.z);
            var gameplayTile = GetGameplayTile(tile.x, tile.z);
            
            if (building.BuildingData.addToBuildingsArray)
                RemoveExistingViewBuildingAtBuildingCoords(building);
            
            // setting position to tile height
            // instantiate a viewBuilding prefab
            var viewBuilding = Instantiate(
                PrefabHolder.Instance.GetBuildingPrefabFromType(building.Type, building.Footprint.x),
                new Vector3(tile.x, tile.height * 1f, tile.z),
                Quaternion.identity, gameplayTile.transform);
            // Must come before ActivateBuilding, which reads UnderlyingBuilding for coordinates,
            // footprint and type.
            viewBuilding.SetUnderlyingBuilding(building);
            // The undo hook runs before activation, so its effects are in place before the
            // building is registered and placed.
            if (isUndo) viewBuilding.UnderlyingBuilding.RunOnUndoInstantiationLogic();


            ActivateBuilding(viewBuilding, isLoadingFromSave, playPlacementEffects, building.BuildingData.addToBuildingsArray);
            AudioHolder.Instance.PlayBuildingPlacementSounds(building.Type, viewBuilding);
            
            return viewBuilding;
        }
        /// <summary>
        /// Also usable on an existing view building: it reparents the building under its root tile,
        /// optionally registers every footprint tile, restores state or rotation tracking, then
        /// sets the height and calls Place.
        /// </summary>
        public void ActivateBuilding(ViewBuilding vb, bool isLoadingFromSave, bool playPlacementEffects, bool assignToBuildingsArray)
        {
            var gameplayTile = GetGameplayTile(vb.UnderlyingBuilding.x, vb.UnderlyingBuilding.z);
            vb.transform.parent = gameplayTile.transform;

            if (assignToBuildingsArray)
                AssignNewViewBuildingToDictionary(vb);
            
            // Loaded water pumps, pound locks and shade pillars use their own load method instead
            // of rotation tracking; every other building, loaded or new, gets rotation tracking if
            // its model is IRotatable and the view has an ITrackRotation component.
            if (isLoadingFromSave && vb.type == Model.Type.WaterPump)
                vb.GetComponent<ViewWaterpump>().LoadPump();
            else if (isLoadingFromSave && vb.type == Model.Type.PoundLock)
                vb.GetComponent<ViewPoundLock>().LoadLock();
            else if (isLoadingFromSave && vb.type == Model.Type.ShadePillar)
                vb.GetComponent<ViewShadePillar>().LoadPillar();
            else
            {
                if (vb.UnderlyingBuilding is IRotatable rotatable)
                    vb.GetComponent<ITrackRotation>()?.TrackRotation(rotatable);
            }

            if (vb.UnderlyingBuilding.Type.IsSkyscraper())
            {
                _skyscrapers = null; //if it's a skyscraper, clear skyscrapers cache
            }

            // Height is updated before Place, so any placement effects start at the final
            // position.
            vb.UpdateInWorldHeight();
            vb.Place(playPlacementEffects, isLoadingFromSave);
        }
        /// <summary>
        /// Checks the root tile first, then every footprint tile. Tests that must hold on every
        /// tile return false at once; three flags only need one passing tile each. Example: a 2x2
        /// footprint at (9,9) on a size-10 map fails when x = 1 gives 10, which is not below 10.
        /// </summary>
        public bool CanPlaceBuildingAtLocation(Building building, Vector2Int location)
        {
            var hasRequiredResources = false;
            var hasCloseCooling = false;
            var checkedPlacement = false;
            
            // Uses the building's own root tile, not the location argument.
            if (!building.PlacementCheckAtRootTile())
                return false; // check starting tile before doing anything else
            
            for (var x = 0; x < building.Footprint.x; x++)
            {
                for (var z = 0; z < building.Footprint.y; z++)
                {
                    // A footprint tile outside 0 to size - 1 on either axis rejects the placement
                    // before MapState is asked for that tile.
                    if (location.x + x < 0 || location.x + x >= MapState.size || location.y + z < 0 ||
                        location.y + z >= MapState.size) return false;


                    var tile = MapState.GetTile(location.x + x, location.y + z);


                    // Building permission on tile check (e.g. beach vegetation)
                    if (!building.AllowedOnTile(tile)) return false;

                    // Check if tile around here is restricted
                    if (CheckRestrictedTiles(tile))
                    {
                        // With no restriction set, CheckRestrictedTiles always returns true, so
                        // this flag passes on the first tile.
                        hasCloseCooling = true;
                    }

                    // building height check;
                    if (!BuildingHeightCheck(building, tile)) return false;

                    // radioactivity check;
                    if (tile.radioactivity > 0) return false;

                    // fire check;
                    if (tile.isOnFire) return false;
                    
                    if (building.TileHasRequiredResources(tile)) hasRequiredResources = true;
                    if (building.PlacementCheckAcrossAllTiles(tile)) checkedPlacement = true;
                }
            }

            // Required resources, the across-tiles check and the restriction set each need only
            // one footprint tile to pass.
            if (!hasRequiredResources) return false;
            if (!checkedPlacement) return false;
            if (!hasCloseCooling) return false;

            return true;
        }
        
        /// <summary>
        /// Makes the building view of one tile match the model. Fire or fissure on either side
        /// stops it early. After that it recreates a building on undo, removes a view building the
        /// model no longer has, lets the view building update itself, and adds or removes tree
        /// props.
        /// </summary>
        public void SyncBuildings(Tile t, GameplayTile gT, bool isUndo)
        {
            if (t.isOnFire || gT.isOnFire)
            {// doesn't affect building because can't be built on fire.
                return;
            }
            if (t.type == Model.Type.Fissure || gT.type == Model.Type.Fissure)
            {// fissures are not allowed to have buildings on them.
                return;
            }
            
            // handle building undo
            if (t.type.IsBuilding() && isUndo)
            {
                // On undo a view building is recreated when the model has a building here that the
                // view lacks or shows a different one.
                var newBuilding = MapState.GetBuildingAt(t);
                var gTViewBuilding = GetViewBuildingAt(gT);
                if (newBuilding != null
                    && (gTViewBuilding == null || gTViewBuilding.UnderlyingBuilding != newBuilding))
                {
                    print("Instantiate " + newBuilding);
                    InstantiateBuilding(newBuilding, false, false, true);
                }
            }

            // Covers both a tile whose view type is still a building and one whose type has
            // changed but still holds a dictionary entry.
            if (!t.type.IsBuilding() && (gT.type.IsBuilding() || GetViewBuildingAt(gT) != null))
            {
                var viewBuilding = GetViewBuildingAt(gT);
                if (viewBuilding != null && viewBuilding.UnderlyingBuilding != null)
                    RemoveExistingViewBuildingAtBuildingCoords(viewBuilding.UnderlyingBuilding);
            }

            // Reads gT.type, which SyncGameplayTile has not yet changed because it calls this
            // method before ChangeType.
            if (gT.type.IsBuilding())
            {
                var viewBuilding = GetViewBuildingAt(gT);
                if (viewBuilding != null && viewBuilding.TryGetComponent(out IUpdateOnTileSync updateOnTileSync))
                    updateOnTileSync.UpdateOnTileSync(gT);
            }

            // Compares the model tile's oldType with its new type. The prop is removed whenever a
            // tree stops being a tree, but added back only during undo.
            if (gT.UnderlyingTile.oldType.IsTree() && !t.type.IsTree())
            {
                PersistentPropsController.Instance.RemovePropAt(gT);
            }

            if (isUndo && !gT.UnderlyingTile.oldType.IsTree() && t.type.IsTree())
            {
                PersistentPropsController.Instance.AddPropAt(PrefabHolder.Instance.treePrefab, gT);
            }
        }

        /// <summary>
        /// Sets the dictionary entry of every footprint tile to null. The last view building found
        /// is then removed from the model, destroyed, and the skyscraper cache is cleared. It does
        /// nothing before Initialized.
        /// </summary>
        public void RemoveExistingViewBuildingAtBuildingCoords(Building newlyPlacedBuilding)
        {
            if (!Initialized) return;
            
            var found = false;
            ViewBuilding viewBuilding = null;
            
            for (var x = 0; x < newlyPlacedBuilding.Footprint.x; x++)
            {
                for (var z = 0; z < newlyPlacedBuilding.Footprint.y; z++)
                {
                    var newGameplayTile = GetGameplayTile(newlyPlacedBuilding.x + x, newlyPlacedBuilding.z + z);
                    // Tiles with no key or a null value are skipped, so an empty footprint returns
                    // without destroying anything.
                    if (!_viewBuildings.ContainsKey(newGameplayTile) || _viewBuildings[newGameplayTile] == null) continue;
                    
                    viewBuilding = _viewBuildings[newGameplayTile];
                    _viewBuildings[newGameplayTile] = null;
                    found = true;
                }
            }

            if (!found || viewBuilding == null) return;
            // Remove runs before the model entry is dropped and before Destroy, while the view
            // building and its model are still intact.
            viewBuilding.Remove();
            MapState.RemoveBuilding(viewBuilding.UnderlyingBuilding);
            Destroy(viewBuilding.gameObject);
            _skyscrapers = null;
        }
        /// <summary>
        /// Only the entry for this one tile is cleared and the model is not changed. Other
        /// footprint entries of the same building keep pointing at the destroyed object until Unity
        /// finishes destroying it, then compare equal to null and PurgeNullBuildings drops them.
        /// </summary>
        public void RemoveViewBuildingAtLocation(int x, int z)
        {
            var newGameplayTile = GetGameplayTile(x, z);

            if (_viewBuildings.ContainsKey(newGameplayTile) && _viewBuildings[newGameplayTile] != null)
            {
                _viewBuildings[newGameplayTile].Remove();
                Destroy(_viewBuildings[newGameplayTile].gameObject);
                _viewBuildings[newGameplayTile] = null;
                _skyscrapers = null;
            }
        }

        /// <summary>
        /// Writes the same view building under every footprint tile, from the root (x, z) to (x +
        /// width - 1, z + depth - 1), replacing any earlier entry.
        /// </summary>
        private void AssignNewViewBuildingToDictionary(ViewBuilding viewBuilding)
        {
            for (var x = 0; x < viewBuilding.UnderlyingBuilding.Footprint.x; x++)
            {
                for (var z = 0; z < viewBuilding.UnderlyingBuilding.Footprint.y; z++)
                {
                    var newGameplayTile = GetGameplayTile(viewBuilding.UnderlyingBuilding.x + x,
                        viewBuilding.UnderlyingBuilding.z + z);
                    _viewBuildings[newGameplayTile] = viewBuilding;
                }
            }
        }
        /// <summary>
        /// Returns null when the dictionary is not yet created or the tile has no key; an entry
        /// that was cleared also comes back null.
        /// </summary>
        public ViewBuilding GetViewBuildingAt(GameplayTile gameplayTile)
        {
            if (_viewBuildings == null) return null;
            if (_viewBuildings.ContainsKey(gameplayTile))
                return _viewBuildings[gameplayTile];
            
            return null;
        }

        /// <summary>
        /// Looks up only the root tile at the building's x and z.
        /// </summary>
        public ViewBuilding GetViewBuilding(Building building)
        {
            if (_viewBuildings == null) return null;
            var gT = GetGameplayTile(building.x, building.z);
            return GetViewBuildingAt(gT);
        }
        
        /// <summary>
        /// Stores the set as given; it applies to later calls of CanPlaceBuildingAtLocation until
        /// ClearTileRestrictions sets it back to null.
        /// </summary>
        public void RestrictNextBuildingToOnlyTheseTiles(HashSet<Tile> tiles)
        {
            _restrictedTileSet = tiles;
        }
        public void ClearTileRestrictions()
        {
            _restrictedTileSet = null;
        }
        public bool CheckRestrictedTiles(Tile tile)
        {
            if (_restrictedTileSet == null) return true;
            if (_restrictedTileSet.Contains(tile)) return true;
            return false;
        }
        /// <summary>
        /// Ocean tiles at height -1 or lower accept any building height; on other tiles the heights
        /// must match exactly, so a building of height 1 on a tile of height 2 is rejected.
        /// </summary>
        private bool BuildingHeightCheck(Building building, Tile tile)
        { // bypass for rocket silo cause the entire thing gets complicated
            if (building.Type == Model.Type.RocketSilo) return true;
            if (building.Type.IsRocketStage()) return true;
            // allowed to build regardless of the ground
            if (building.Type == Model.Type.LakeVegetationator) return true;
            
            var height = building.Height;
            
            if (tile.height <= -1 && tile.type.IsOcean())
            {
                return true;
            }
            if (tile.height != height) return false;
            return true;
        }

        public void MakeAllSkyscrapersTransparent()
        {
            foreach (var viewSkyscraper in Skyscrapers)
            {
                viewSkyscraper.TurnTransparent();
            }
        }
        public void MakeAllSkyscrapersOpaque()
        {
            foreach (var viewSkyscraper in Skyscrapers)
            {
                viewSkyscraper.TurnOpaque();
            }
        }
        /// <summary>
        /// Builds the cache from Buildings, which has already purged null entries and removed
        /// duplicates, and keeps it until a removal or skyscraper activation sets it back to null.
        /// </summary>
        private HashSet<ViewSkyscraper> GetSkyscrapers()
        {
            if (_skyscrapers != null) return _skyscrapers;
            
            _skyscrapers = new HashSet<ViewSkyscraper>();
            foreach (var viewBuilding in Buildings)
            {
                // The implicit bool conversion of a UnityEngine.Object is false once the object is
                // destroyed.
                if (viewBuilding == true && viewBuilding.type.IsSkyscraper())
                {
                    _skyscrapers.Add(viewBuilding.GetComponent<ViewSkyscraper>());
                }
            }
            
            return _skyscrapers;
        }

        //Monorail Management
        public void AddMonorailVehicle(MonorailVehicle vehicle)
        {
            // The set is created on first use, so remove and count must handle it still being
            // null.
            if (_monorailVehicles == null)
                _monorailVehicles = new HashSet<MonorailVehicle>();

            _monorailVehicles.Add(vehicle);
        }

        public void RemoveMonorailVehicle(MonorailVehicle vehicle)
        {
            if (_monorailVehicles == null) return;
            if (_monorailVehicles.Contains(vehicle)) _monorailVehicles.Remove(vehicle);
        }

        public int GetMonorailVehicleCount()
        {
            if (_monorailVehicles == null) return 0;

            // Iterates over a copy because a HashSet cannot be changed while it is being
            // enumerated; null entries are dropped before counting.
            foreach (var o in _monorailVehicles.ToArray())
            {
                if (o == null)
                {
                    Debug.LogWarning("Removing null monorail vehicle".Yellow());
                    _monorailVehicles.Remove(o);
                }
            }
            return _monorailVehicles.Count;
        }

        public bool Initialized { get; private set; }

        private void InitializedMainGrid()
        {
            // Filled column by column; the cell at (x, z) sits at index x * _w + z, so on a 10 by
            // 10 map (3, 4) is index 34.
            _mainGrid = new GameplayTile[_w * _h];
            
            for (var x = 0; x < _w; x++)
            {
                for (var z = 0; z < _h; z++)
                {
                    InstantiateGameplayTile(x, z);
                }
            }
        }
        private void InstantiateGameplayTile(int x, int z)
        {
            var gameplayTile = Instantiate(gameplayTilePrefab, new Vector3(x, 0f, z), Quaternion.identity,
                mainGridParent);
            gameplayTile.name = "Gameplay Tile" + " (" + x + "," + z + ")";
            _mainGrid[x * _w + z] = gameplayTile;
            var tile = MapState.GetTile(x, z);
            // Each tile starts with the model tile's type and height.
            gameplayTile.SetStartingState(tile.type, tile.height, Model.Region.None);
        }
        
        private void InitializedOffsetGrid()
        {
            _offsetGrid = new LandscapeTile[_wO * _hO];
            
            for (var x = 0; x < _wO; x++)
            {
                for (var z = 0; z < _hO; z++)
                {
                    InstantiateLandscapeTile(x, z);
                }
            }
        }
        private void InstantiateLandscapeTile(int x, int z)
        {
            // Shifted by half a unit on both axes so each landscape tile sits on the shared corner
            // of four gameplay cells; corner (0,0) is at (-0.5, -0.5).
            var landscapeTile = Instantiate(landscapeTilePrefab, new Vector3(x - 0.5f, 0f, z - 0.5f), Quaternion.identity, offsetGridParent);
            landscapeTile.name = "Landscape Tile" + " (" + x + "," + z + ")";
            _offsetGrid[x * _wO + z] = landscapeTile;
        }

        private void LinkVerts()
        {
            // Runs over every corner, from 0 to size on each axis. Each corner is linked to the
            // corners next to it and to up to four cells touching it. Missing neighbours at the
            // edges are skipped, so corner (0,0) gets only cell (0,0).
            for (var x = 0; x < _w + 1; x++)
            {
                for (var z = 0; z < _h + 1; z++)
                {
                    foreach (var dir in new[]
                    {
                        new Vector2Int(1, 0),
                        new Vector2Int(-1, 0),
                        new Vector2Int(0, 1),
                        new Vector2Int(0, -1)
                    })
                    {
                        if (CheckVertInRange(x + dir.x, z + dir.y))
                            _offsetGrid[x * _wO + z].Vert.connectedVerts.Add(dir,
                                _offsetGrid[(x + dir.x) * _wO + (z + dir.y)].Vert);
                        }

                    // Offsets (0,0), (-1,0), (0,-1) and (-1,-1) point at the cells whose corner
                    // this is, which are the cells below and to the left of its index.
                    foreach (var dir in new[]
                    {
                        new Vector2Int(0, 0),
                        new Vector2Int(-1, 0),
                        new Vector2Int(0, -1),
                        new Vector2Int(-1, -1)
                    })
                    {
                        if (CheckCellInRange(x + dir.x, z + dir.y))
                            _offsetGrid[x * _wO + z].Vert.surroundingCells.Add(dir,
                                _mainGrid[(x + dir.x) * _w + (z + dir.y)].Cell);
                    }
                }
            }
        }
        private void LinkCells()
        {
            // Links each cell to its in-range edge neighbours and to its four corners; corners at
            // x + 1 and z + 1 are always in range, since the offset grid is one larger.
            for (var x = 0; x < _w; x++)
            {
                for (var z = 0; z < _h; z++)
                {
                    foreach (var dir in new[]
                    {
                        new Vector2Int(1, 0),
                        new Vector2Int(-1, 0),
                        new Vector2Int(0, 1),
                        new Vector2Int(0, -1)
                    })
                    {
                        if (CheckCellInRange(x + dir.x, z + dir.y))
                            _mainGrid[x * _w + z].Cell.neighbouringCells.Add(dir,
                                _mainGrid[(x + dir.x) * _w + (z) + dir.y].Cell);
                    }
                    
                    foreach (var dir in new[]
                    {
                        new Vector2Int(0, 0),
                        new Vector2Int(1, 0),
                        new Vector2Int(0, 1),
                        new Vector2Int(1, 1)
                    })
                    {
                        
                        if (CheckVertInRange(x + dir.x, z + dir.y))
                            _mainGrid[x * _w + z].Cell.cornerVerts.Add(dir,
                                _offsetGrid[(x + dir.x) * _wO + z + dir.y].Vert);
                    }
                }
            }
        }

        private void SetStartingVisuals()
        {
            // Recalculates every corner, including the extra row and column. Cell visuals are
            // updated only where x and z are still inside the main grid.
            for (var x = 0; x < _wO; x++)
            {
                for (var z = 0; z < _hO; z++)
                {
                    _offsetGrid[x * _wO + z].RecalculateVisuals(true);
                    if (x < _w && z < _h)
                    {
                        _mainGrid[x * _w + z].GetComponent<CellVisuals>().UpdateVisuals(Model.Region.None);
                    }
                }
            }
            
        }
        private void InitializeBuildings()
        {
            // The dictionary is created here, so before this step, lookups return null and
            // Purge-based calls would fail.
            _viewBuildings = new Dictionary<GameplayTile, ViewBuilding>();

            foreach (var building in MapState.Buildings)
            {
                // Each building is wrapped on its own, so one that fails to create is logged and
                // the rest still load.
                try
                {
                    print("Instantiating " + building);
                    InstantiateBuilding(building, true, false, false);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed to instantiate " + building + "\n" + ex);
                }
            }
        }

        private void InitializeMisc()
        {
            // Three missions each spawn an ocean swell, placed at the same x on all three but at
            // different heights and depths; all are skipped when loading for tutorial video
            // recording.
            if (GameController.Instance.GameState.missionKey == Mission.CoastalCity &&
                GameController.LoadMode != LoadMode.TutorialVideoRecording)
            {
                Instantiate(PrefabHolder.Instance.oceanSwellPrefab, new Vector3(GameConstants.MapSize / 2, -1, 2.5f),
                    Quaternion.Euler(90, 0, 0));
            }

            if (GameController.Instance.GameState.missionKey == Mission.PolarFjord &&
            GameController.LoadMode != LoadMode.TutorialVideoRecording)
            {
                Instantiate(PrefabHolder.Instance.oceanSwellPrefab, new Vector3(GameConstants.MapSize / 2, -0.9f, 4.5f),
                    Quaternion.Euler(90, 0, 0));                
            }
            if (GameController.Instance.GameState.missionKey == Mission.TemperateBay &&
            GameController.LoadMode != LoadMode.TutorialVideoRecording)
            {
                Instantiate(PrefabHolder.Instance.oceanSwellPrefab, new Vector3(GameConstants.MapSize / 2, -0.9f, 4.5f),
                    Quaternion.Euler(90, 0, 0));                
            }
        }

        /// <summary>
        /// True as soon as type, height, radioactivity or pipe differs. Evaluation stops at the
        /// first difference found.
        /// </summary>
        public bool IsGameplayTileDifferentToTile(UnityEngine.Vector2Int point)
        {
            var gT = _mainGrid[point.x * _w + point.y];
            var t = MapState.GetTile(point.x, point.y);
            return IsGameplayTileTypeDifferentToTile(gT, t) 
                   || IsGameplayTileHeightDifferentToTile(gT, t)
                   || IsGameplayTileRadioactivityDifferentToTile(gT, t)
                   || IsGameplayTilePipeDifferentToTile(gT, t);
        }
        private bool IsGameplayTileTypeDifferentToTile(GameplayTile gT, Tile t) => gT.type != t.type;
        /// <summary>
        /// Also reports a height change when the model tile can now be a lake tile and the view
        /// tile cannot, even if the stored heights are equal.
        /// </summary>
        private bool IsGameplayTileHeightDifferentToTile(GameplayTile gT, Tile t) => gT.height != t.height
        || (!gT.type.CanBeLakeTile() && t.type.CanBeLakeTile()); // a change to lake type will affect height.
        private bool IsGameplayTileRadioactivityDifferentToTile(GameplayTile gT, Tile t) => gT.radioactivity != t.radioactivity;
        private bool IsGameplayTilePipeDifferentToTile(GameplayTile gT, Tile t) => gT.pipe != t.isPipe;

        /// <summary>
        /// All four differences are read before anything changes, because SyncBuildings and the
        /// Change calls update the view tile. Returns true when something was synced, false when
        /// the tile already matched.
        /// </summary>
        public bool SyncGameplayTile(Vector2Int point, bool isUndo, bool minorEvent)
        {
            var gT = _mainGrid[point.x * _w + point.y];
            var t = MapState.GetTile(point.x, point.y);
            
            var isDifferentType = IsGameplayTileTypeDifferentToTile(gT, t); 
            var isDifferentHeight = IsGameplayTileHeightDifferentToTile(gT, t);
            var isDifferentRadioactivity = IsGameplayTileRadioactivityDifferentToTile(gT, t);
            var isDifferentPipe = IsGameplayTilePipeDifferentToTile(gT, t);
            
            if (isDifferentType || isDifferentHeight || isDifferentRadioactivity || isDifferentPipe)
            {
                SyncBuildings(t, gT, isUndo);
                if (isDifferentType)
                {
                    // The origin starts as the zero vector, meaning none found. The building that
                    // last changed the tile supplies its centre, and failing that the tile's own
                    // position is used.
                    Vector3 origin = new Vector3();

                    try
                    {
                        if (t.lastModifiedBy?.building != null)
                        {
                            Building lastModifiedByBuilding = t.lastModifiedBy.building;
                            var buildingTile = GetGameplayTile(lastModifiedByBuilding.x, lastModifiedByBuilding.z);
                            var viewBuilding = GetViewBuildingAt(buildingTile);
                            if (viewBuilding)
                                origin = viewBuilding.GetCentre();
                        }
                    }
                    catch (Exception)
                    {
                        Debug.Log("Could not find origin for " + t + " " + t.lastModifiedBy);
                    }
                        
                    // An origin that is exactly the zero vector is treated as not found and
                    // replaced by the tile position.
                    if (origin == default) origin = GetGameplayTile(t.x, t.z).transform.position;

                    // Uses the view tile's type from before the change, so a tile that was snowy
                    // bounces whatever it turns into.
                    var bounce = t.type.ShouldBounceOnChange() || gT.type.IsSnowy();
                    
                    gT.ChangeType(t.type, isUndo, origin, bounce, minorEvent);
                    // On undo, a view tile left without fire has its burnable's fire stopped.
                    if (isUndo && !gT.isOnFire)
                        gT.burnable.StopFire();
                }

                if (isDifferentHeight) gT.ChangeHeight(t.height, Model.Region.None);
                if (isDifferentRadioactivity) gT.ChangeRadioactivity(t.radioactivity);
                if (isDifferentPipe) gT.ChangePipe(t.isPipe, isUndo);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Valid corner indices run from 0 to size on each axis, one more than the cell range
        /// checked by CheckCellInRange.
        /// </summary>
        private bool CheckVertInRange(int x, int y)
        {
            return x >= 0 && x < _wO && y >= 0 && y < _hO;
        }
        private bool CheckCellInRange(int x, int y)
        {
            return x >= 0 && x < _w && y >= 0 && y < _h;
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to the even integer, so 2.5 maps to tile 2 and 3.5 to
        /// tile 4.
        /// </summary>
        public GameplayTile GetGameplayTile(float x, float z) => GetGameplayTile(Mathf.RoundToInt(x), Mathf.RoundToInt(z));

        /// <summary>
        /// Returns null before the grid exists or for coordinates outside 0 to size - 1.
        /// </summary>
        public GameplayTile GetGameplayTile(int x, int z)
        {
            if (_mainGrid == null) return null;
            if (!CheckCellInRange(x, z)) return null;
            return _mainGrid[x * _w + z];
        }
        public GameplayTile GetGameplayTile(Vector2Int vector2Int)
        {
            return GetGameplayTile(vector2Int.x, vector2Int.y);
        }
        public GameplayTile GetGameplayTile(Tile tile)
        {
            return GetGameplayTile(tile.x, tile.z);
        }

        public GameplayTile[] GetGameplayTilesOfType(params Model.Type[] types)
        {
            return GetAllGameplayTiles().Where(gT => gT != null && types.Contains(gT.type)).ToArray();
        }
        
        public LandscapeTile GetLandscapeTile(int x, int z)
        {
            if (_offsetGrid == null) return null;
            if (!CheckVertInRange(x, z)) return null;
            return _offsetGrid[x * _wO + z];
        }

        /// <summary>
        /// Returns a new array each call, so callers may change it without touching the grid.
        /// </summary>
        public GameplayTile[] GetAllGameplayTiles()
        {
            return _mainGrid.Cast<GameplayTile>().ToArray();
        }

        public LandscapeTile[] GetAllLandscapeTiles()
        {
            return _offsetGrid.Cast<LandscapeTile>().ToArray();
        }


        /// <summary>
        /// A water-edge tile is on the edge when any of its four direct neighbours is neither
        /// water-edge capable nor concrete; neighbours that come back null are skipped.
        /// </summary>
        public bool IsTileOnWatersEdge(Model.Tile tile)
        {
            if (!tile.type.CanHaveWaterEdge()) return false;
            
            var northneighbour = MapState.GetTile(tile.x, tile.z + 1);

            if (northneighbour != null)
            {
                if (!northneighbour.type.CanHaveWaterEdge() && !northneighbour.type.IsConcrete()
                ) // if not a water type or concrete type
                    return true;
            }
            
            var southneighbour = MapState.GetTile(tile.x, tile.z - 1);

            if (southneighbour != null)
            {
                if (!southneighbour.type.CanHaveWaterEdge() && !southneighbour.type.IsConcrete()
                ) // if not a water type or concrete type
                    return true;
            }
                
            var westneighbour = MapState.GetTile(tile.x - 1, tile.z);

            if (westneighbour != null)
            {
                if (!westneighbour.type.CanHaveWaterEdge() &&
                    !westneighbour.type.IsConcrete()) // if not a water type or concrete type
                    return true;
            }

            var eastneighbour = MapState.GetTile(tile.x + 1, tile.z);

            if (eastneighbour != null)
            {
                if (!eastneighbour.type.CanHaveWaterEdge() &&
                    !eastneighbour.type.IsConcrete()) // if not a water type or concrete type
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Returns the height at which things should stand on this tile. Ocean-type tiles return a
        /// fixed value whatever their stored height; river, ice and beach types sit a quarter unit
        /// below their tile height.
        /// </summary>
        public float GetSurfaceHeightFromTile(GameplayTile tile)
        {
            switch (tile.type)
            {
                default:
                    // if not, offset heights by a little so things appear underground & concrete doesn't clip
                    if (tile.UnderlyingTile.concreteHeight >= tile.height)
                        return tile.height + 0.2f; 
                    else
                        return tile.height;
                case Model.Type.Ocean:
                case Model.Type.DirtyOcean:
                case Model.Type.Coral:
                case Model.Type.Kelp:
                case Model.Type.OceanRock:
                    return -0.5001f;
                case Model.Type.River:
                case Model.Type.Ice:
                    return tile.height - 0.25f;
                case Model.Type.Beach:
                case Model.Type.BeachVegetation:
                    return tile.height - 0.25f;
            }
        }
        /// <summary>
        /// Only aquatic animals get deeper values on water tiles: a fixed -0.7501 on ocean types,
        /// -1.0001 on ocean rock, and half a unit below the tile on rivers. Every other tile, and
        /// every non-aquatic animal, uses the surface height.
        /// </summary>
        public float GetAnimalHeightFromTile(GameplayTile tile, AnimalConfig config)
        {
            if (config.behaviourSettings.aquatic)
            {
                switch (tile.type)
                {
                    default:
                        return GetSurfaceHeightFromTile(tile);
                    case Model.Type.OceanRock:
                        return -1.0001f;
                    case Model.Type.Ocean:
                    case Model.Type.DirtyOcean:
                    case Model.Type.Coral:
                    case Model.Type.Kelp:
                        return -0.7501f;
                    case Model.Type.River:
                        return tile.height - 0.5f;
                }
            }
            else return GetSurfaceHeightFromTile(tile);
            
        }
    }

}
