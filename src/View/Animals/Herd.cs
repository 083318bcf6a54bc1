/*
 * Manages one group of animals of a single type. Init picks a home tile, builds the territory and
 * a window of path nodes around it, registers the herd, then polls every half second to spawn
 * animals until the target count is met. The tile-list helpers pick tiles inside a circle of the
 * handler's herd range around the herd, filtered by the config's spawnable, walkable or altmode
 * types and height rules, and fall back to the tile under the herd when nothing fits. Ground
 * movement runs A* over the node window and turns the node list into a cubic spline, while air
 * movement builds splines directly and raises or lowers them when they cross another animal's air
 * reservation. Removal is staged: a flag stops spawning, then one random animal is removed per
 * step until the herd destroys itself.
 */
using System.Collections.Generic;
using System.Linq;
using Controller.Map;
using Data;
using Framework;
using UnityEngine;
using Utils;
using Utils.AStar;
using View.Tiles.Gameplay;
using Dreamteck.Splines;
using Model;
using Random = UnityEngine.Random;
using View.Animals.AnimalRequirements;
using View.Handlers;

namespace View.Animals
{
    /// <summary>
    /// Handler for group of animals with spawn restrictions.  
    /// </summary>
    public class Herd : MonoBehaviour
    {
        /// <summary>
        /// Tile the herd is anchored to. Init sets it once through FindHomeTile, and it then serves
        /// as the centre for the spawn-height comparison, the territory validity checks, path
        /// validation and the path-node window.
        /// </summary>
        public GameplayTile homeTile;
        
        public List<GameplayTile> Territory { get => _territory; }
        /// <summary>
        /// Tiles in herd range whose type is walkable or spawnable, or altmode-walkable when the
        /// config has an altmode. UpdateTerritory rebuilds it.
        /// </summary>
        [SerializeField] private List<GameplayTile> _territory;
        
        public AnimalType AnimalTypeType => _animalTypeType;
        private AnimalType _animalTypeType;

        /// <summary>
        /// Init takes this from AnimalsPrefabHolder for the herd's type. Every tile filter below
        /// reads its type lists and behaviour settings.
        /// </summary>
        public AnimalConfig animalConfig;
        /// <summary>
        /// Number of animals EvaluateAnimalNumber keeps spawning towards. It comes from Init's
        /// targetCount, which defaults to 1.
        /// </summary>
        public int animalTargetCount;
        [SerializeField] public List<Animal> animals;
        public int nextID;

        /// <summary>
        /// Snapshot of each territory tile's type, keyed by grid position. UpdateTerritory writes
        /// it and CheckForTerritoryUpdate compares against it to spot tiles whose type has changed.
        /// </summary>
        private Dictionary<Vector2Int, Type> _tileChangeDetector;
        /// <summary>
        /// Upper bound on the cross-product y value in GetUpdatedTurnSpline. Together with the
        /// fixed -0.2 lower bound, it sets how closely a sample must face the target before the
        /// turn is cut short.
        /// </summary>
        private const float turnSharpnessTolerance = 0.2f;

        /// <summary>
        /// Zero-based sub-array of the handler's shared node grid, covering the home tile plus or
        /// minus twice the herd range. SetHerdPathNodes builds it.
        /// </summary>
        private PathNode[,] _pathNodesInTerritory;
        private SpatialAStar<PathNode, AnimalPathContext> aStar;
        /// <summary>
        /// pathXOffset and pathYOffset are the shared-grid indices of the window's first column and
        /// row, so subtracting them turns a shared index into a local one. endIndexX and endIndexY
        /// are the exclusive upper bounds.
        /// </summary>
        private int pathXOffset, endIndexX, pathYOffset, endIndexY;
        /// <summary>
        /// Nodes per tile along each axis, copied from the handler. World coordinates are
        /// multiplied by it to get node indices.
        /// </summary>
        private int nodesPerTile;
        /// <summary>
        /// Set once removal starts so that EvaluateAnimalNumber stops spawning.
        /// </summary>
        private bool removeHerd;

        /// <summary>
        /// Used by FloodRecursive: maps each visited tile to the largest remaining search distance
        /// it was reached with.
        /// </summary>
        private Dictionary<GameplayTile,int> _checked;
        /// <summary>
        /// Used by FloodRecursive: rejected tiles grouped by how many steps from the activated tile
        /// they were reached.
        /// </summary>
        private Dictionary<int, List<Vector2Int>> tileIntervals;
        /// <summary>
        /// Count of consecutive spawn attempts that returned no animal; a success resets it.
        /// </summary>
        private int _failedPlacements;

        private void Awake()
        {
            // Created on wake, so the list exists before Init or AddAnimalToHerd touch it.
            animals = new List<Animal>();
        }

        
        public void Init(AnimalType type, GameplayTile activatedTile, int targetCount = 1)
        {
            // This runs before any validation, so the type is activated even when the herd is
            // destroyed further down for an invalid home tile.
            AnimalsHandler.Instance.ActivateAnimalType(type);
            
            _animalTypeType = type;
            // animalConfig must be set before FindHomeTile runs, because that method reads the
            // config's spawnable types and behaviour settings.
            animalConfig = AnimalsPrefabHolder.Instance.animalConfigs[type];
            animalConfig.behaviourSettings.ValidateBehaviourSettings();
            animalTargetCount = targetCount;
            
            // Behaviour lists are reached through the shared config. Each one is initialised with
            // the type's name only while its initialised flag is still false.
            foreach (var b in animalConfig.behaviourLists.behaviourLists.Values)
            {
               if (!b.initialised)
                   b.Init(_animalTypeType.ToString()); 
            }
            
            // The home tile is chosen first and the transform moved onto it. The territory and
            // spawn queries that follow centre on transform.position, so this move must come
            // before them.
            homeTile = FindHomeTile(activatedTile);
            transform.position = new Vector3(homeTile.X, homeTile.height, homeTile.Z);
            // First setup builds the territory and the path-node window. If the handler rejects
            // the home tile for this animal, it starts removal instead.
            CheckForTerritoryUpdate(true);
            
            // FindHomeTile can fall back to the activated tile. A home tile whose type is not
            // spawnable destroys the herd before it is registered with the handler.
            if (!Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, homeTile.type))
            {
                Debug.LogError($"Tried to spawn a herd of type {_animalTypeType} to invalid tile at tile {homeTile.X},{homeTile.Z} with type {homeTile.type}");
                Destroy(gameObject);
                return;
            }
            
            AnimalsHandler.Instance.AddHerd(this);

            // Spawning is polled every 0.5 s, starting at once. The method is named by string, so
            // renaming EvaluateAnimalNumber breaks this without a compile error.
            InvokeRepeating("EvaluateAnimalNumber", 0, 0.5f);
        }

        #region Spawning

        /// <summary>
        /// Picks the home tile in two stages. In the first, a forced-home setting returns the
        /// activated tile at once, and a spawnable tile within the height rule that lies at least
        /// herdRange from every edge is returned as is. An unsuitable tile is replaced by a flood
        /// search. In the second stage, four passes (min X, min Z, max X, max Z) slide the tile
        /// inward wherever that edge is too close, each pass reading the tile left by the previous
        /// one.
        /// </summary>
        public GameplayTile FindHomeTile(GameplayTile activatedTile)
        {
            var tile = activatedTile;
            var mapSize = MapController.Instance.MapState.size;
            var herdRange = AnimalsHandler.Instance.herdRange;
            bool restrictHeight = animalConfig.behaviourSettings.restrictToHeight;

            bool forceUseActivatedTileAsHomeTile = animalConfig.behaviourSettings.forceUseActivatedTileAsHomeTile;
            IntRange heightTarget = animalConfig.behaviourSettings.heightTarget;

            // The forced setting skips every type, height and edge check.
            if (forceUseActivatedTileAsHomeTile)
            {
                return activatedTile;
            }

            if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, activatedTile.type) && (!restrictHeight || heightTarget.InRange(activatedTile.height)))
            {
                // Edge test: the tile must be herdRange or more from x=0, from z=0 and from both
                // far edges. Example: with mapSize 64 and herdRange 5, X values from 5 to 59 pass.
                if (activatedTile.X >= herdRange && activatedTile.Z >= herdRange && mapSize - activatedTile.X >= herdRange && mapSize - activatedTile.Z >= herdRange)
                {
                    return activatedTile;
                }
            }
            else
            {
                _checked = new Dictionary<GameplayTile, int>();
                tileIntervals = new Dictionary<int, List<Vector2Int>>();
                // The flood search runs when the activated tile's type is not spawnable or its
                // height fails the rule. A spawnable tile that fails only the edge test goes
                // straight to the edge shifts below.
                tile = FloodRecursive(activatedTile, herdRange, 0);
                if (tile == null)
                {
                    Debug.Log("Failed to find a usable home tile for Herd!");
                    tile = activatedTile;
                }
            }

            // Walks i from 0 to herdRange - X, checking the tile at column X+i, then one row up,
            // then one row down. Each hit overwrites tile, so the last accepted column wins.
            // Example: herdRange 5 and X 2 give 4 iterations over columns 2 to 5. If all four are
            // spawnable, tile ends at column 5, exactly herdRange from the edge.
            if (tile.X < herdRange)
            {
                var xPos = tile.X;
                var zPos = tile.Z;
                int iterations = herdRange - xPos + 1;


                for (int i = 0; i < iterations; i++)
                {
                    // Check if placing on the x min side is valid
                    var newTile = MapController.Instance.GetGameplayTile(xPos + i, zPos);
                    if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = newTile;
                            continue;
                        }
                    }

                    // Check if placing one above the invalid location on the x min side
                    newTile = MapController.Instance.GetGameplayTile(xPos + i, zPos + 1);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = newTile;
                            continue;
                        }
                    }

                    // Check if placing one below the invalid location on the x min side
                    newTile = MapController.Instance.GetGameplayTile(xPos + i, zPos - 1);

                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                            tile = newTile;
                    }
                }
            }

            // The same sweep along Z for the low-Z edge, starting from the tile the X pass left,
            // with the side checks one column right and then one left. Example: herdRange 5 and Z
            // 1 give 5 iterations over rows 1 to 5.
            if (tile.Z < herdRange)
            {
                var xPos = tile.X;
                var zPos = tile.Z;
                int iterations = herdRange - zPos + 1;

                for (int i = 0; i < iterations; i++)
                {
                    // Check if placing on the y min side is valid
                    var newTile = MapController.Instance.GetGameplayTile(xPos, zPos + i);
                    if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = MapController.Instance.GetGameplayTile(xPos, zPos + i);
                            continue;
                        }
                    }

                    // Check if placing one right of the invalid location on the y min side
                    newTile = MapController.Instance.GetGameplayTile(xPos + 1, zPos + i);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = newTile;
                            continue;
                        }
                    }
                    
                    // Check if placing one left of the invalid location on the y min side
                    newTile = MapController.Instance.GetGameplayTile(xPos - 1, zPos + i);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                            tile = newTile;
                    }
                }
            }

            // Far-X edge. i starts at 1, so the tile's own column is not checked again. Example:
            // mapSize 64, herdRange 5 and X 62 give mapSize - X = 2 and 4 iterations, checking
            // columns 61, 60 and 59.
            if (mapSize - tile.X < herdRange)
            {
                var xPos = tile.X;
                var zPos = tile.Z;
                int iterations = herdRange - (mapSize - xPos) + 1;

                for (int i = 1; i < iterations; i++)
                {
                    // Check if placing on the x max side is valid
                    var newTile = MapController.Instance.GetGameplayTile(xPos - i, zPos);
                    if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = MapController.Instance.GetGameplayTile(xPos - i, zPos);
                            continue;
                        }
                    }

                    // Check if placing one above the invalid location on the x max side
                    newTile = MapController.Instance.GetGameplayTile(xPos - i, zPos + 1);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = newTile;
                            continue;
                        }
                    }

                    // Check if placing one below the invalid location on the x max side
                    newTile = MapController.Instance.GetGameplayTile(xPos - i, zPos - 1);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                            tile = newTile;
                    }
                }
            }

            // Far-Z edge: the far-X sweep applied along Z with right and left side checks. It
            // reads the tile left by all three earlier passes.
            if (mapSize - tile.Z < herdRange)
            {
                var xPos = tile.X;
                var zPos = tile.Z;
                int iterations = herdRange - (mapSize - zPos) + 1;

                for (int i = 1; i < iterations; i++)
                {
                    // Check if placing on the y max side is valid
                    var newTile = MapController.Instance.GetGameplayTile(xPos, zPos - i);
                    if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = MapController.Instance.GetGameplayTile(xPos, zPos - i);
                            continue;
                        }
                    }

                    // Check if placing one right of the invalid location on the y max side
                    newTile = MapController.Instance.GetGameplayTile(xPos + 1, zPos - i);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                        {
                            tile = newTile;
                            continue;
                        }
                    }
                    
                    // Check if placing one left of the invalid location on the y max side
                    newTile = MapController.Instance.GetGameplayTile(xPos - 1, zPos - i);
                    if (newTile != null && Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, newTile.type))
                    {
                        if (!restrictHeight || heightTarget.InRange(newTile.height))
                            tile = newTile;
                    }
                }
            }

            // When no checked tile passed, the result can still be near an edge or of an
            // unspawnable type. Init rejects an unspawnable type.
            return tile;
        }

        /// <summary>
        /// Depth-first search from t over neighbours in the order up, down, right, left. It returns
        /// the first tile that is spawnable and accepted by the handler, which is not necessarily
        /// the nearest one. distance is the remaining budget: it drops by one per step, and a call
        /// returns null at zero, so with herdRange 3 only tiles up to two steps from the start are
        /// tested. _checked and tileIntervals must be freshly created first, as FindHomeTile does.
        /// </summary>
        private GameplayTile FloodRecursive(GameplayTile t, int distance, int distanceSearched)
        {
            if (distance <= 0)
                return null;

            // If the tile was already reached with the same or a larger budget, this branch can
            // find nothing new. Reaching it again with a larger budget explores further out from
            // it.
            if (_checked.ContainsKey(t))
            {
                if(_checked[t] >= distance)
                    return null;
            }

            _checked[t] = distance;
            // Collects the animal types named by other-species-in-range spawn requirements and
            // passes them to the handler's distance check. The list is rebuilt on every call.
            var otherSpeciesRequirements = animalConfig.spawnRequirements.requirements.OfType<AnimalOtherSpeciesInRangeRequirement>().ToList();
            List<AnimalType> otherSpeciesTypes = new List<AnimalType>();
            foreach (AnimalOtherSpeciesInRangeRequirement r in otherSpeciesRequirements)
            {
                otherSpeciesTypes.Add(r.AnimalTypeType);
            }
            var GT = new Vector2Int(t.X, t.Z);
            // A tile too close to existing herds fails without exploring its neighbours, so the
            // search never passes through such an area.
            if (!AnimalsHandler.Instance.SufficientDistanceFromAllHerds(GT, AnimalsHandler.Instance.IsFlyer(_animalTypeType), otherSpeciesTypes)) {
                return null;
            }
            // Acceptance needs both a spawnable type and the handler's validity check for this
            // animal type and config.
            if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, t.type) && AnimalsHandler.Instance.CheckTileForAnimalValidity(_animalTypeType, animalConfig, t))
            {
                return t;
            }
            else
            {
                // Every rejected tile has its depth recorded before its neighbours are searched.
                if (!tileIntervals.ContainsKey(distanceSearched))
                {
                    tileIntervals.Add(distanceSearched, new List<Vector2Int>());
                }

                tileIntervals[distanceSearched].Add(new Vector2Int(t.X, t.Z));
                var up = MapController.Instance.GetGameplayTile(t.X, t.Z + 1);

                if (up != null)
                {
                    // A hit from any neighbour is returned immediately, which ends the whole
                    // search.
                    var s = FloodRecursive(up, distance - 1, distanceSearched + 1);
                    
                    if (s != null)
                    {
                        return s;
                    }
                }

                var down = MapController.Instance.GetGameplayTile(t.X, t.Z - 1);

                if (down != null)
                {
                    var s = FloodRecursive(down, distance - 1, distanceSearched + 1);
                    if (s != null)
                    {
                        return s;
                    }
                }

                var right = MapController.Instance.GetGameplayTile(t.X + 1, t.Z);

                if (right != null)
                {
                    var s = FloodRecursive(right, distance - 1, distanceSearched + 1);
                    if (s != null)
                    {
                        return s;
                    }
                }

                var left = MapController.Instance.GetGameplayTile(t.X - 1, t.Z);

                if (left != null)
                {
                    var s = FloodRecursive(left, distance - 1, distanceSearched + 1);
                    if (s != null)
                    {
                        return s;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Init invokes this every 0.5 s. It tries one spawn per call while the herd is below
        /// target, and a null from SpawnAnimal counts as a failure. The 51st failure in a row
        /// (counter above 50) starts RemoveHerd, whose flag then stops later calls from spawning.
        /// </summary>
        private void EvaluateAnimalNumber()
        {
            if(!removeHerd)
            {
                if(animals.Count < animalTargetCount)
                {
                    var animal = AnimalsPrefabHolder.Instance.SpawnAnimal(_animalTypeType, homeTile, this);

                    if(animal == null)
                    {
                        _failedPlacements++;
                        if(_failedPlacements > 50)
                        {
                            RemoveHerd();
                        }
                    }
                    else
                    {
                        _failedPlacements = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Puts together all the relevant variables to evaluate requirements for a new herd and evaluates them. Used to remove herds that end up after a Dynamic Requirement is instantiated.
        /// </summary>
        private bool EvaluatePositionValidityForHerd(GameplayTile targetTile)
        {
            // Requirements are evaluated against every tile within herdRange of the target tile,
            // not only the target itself.
            var singleTileRequirementsToCheck = GetTilesInCircle(AnimalsHandler.Instance.herdRange, targetTile);
            var context = new AnimalRequirementsContext(_animalTypeType, targetTile, singleTileRequirementsToCheck, animalConfig);

            // The requirement set is read from the prefab holder's config for this type, the same
            // config Init assigned to animalConfig.
            var herdRequirement = AnimalsPrefabHolder.Instance.animalConfigs[_animalTypeType].spawnRequirements;
            return herdRequirement.EvaluateRequirements(context);
        }

        #endregion

        #region Adding/Removing Animals
        
        /// <summary>
        /// Links both ways: the list gains the animal and the animal is given this herd.
        /// </summary>
        public void AddAnimalToHerd(Animal animal)
        {
            animals.Add(animal);
            animal.SetHerd(this);
        }

        /// <summary>
        /// Only the list entry is dropped; the animal's own herd reference is left unchanged.
        /// </summary>
        public void RemoveAnimalFromHerd(Animal animal)
        {
            animals.Remove(animal);
        }

        /// <summary>
        /// One removal step. While animals remain, a random one is told to remove itself. Once the
        /// list is empty, the herd unregisters from the handler and destroys its GameObject, a
        /// branch reached only after removed animals have left this list.
        /// </summary>
        private void RemoveHerdStep()
        {
            if (animals.Count > 0)
            {
                animals[Random.Range(0, animals.Count)].RemoveAnimal();
            }
            else
            {
                AnimalsHandler.Instance.RemoveHerdFromList(this);
                Debug.Log($"{_animalTypeType} Herd removed");
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Staged removal, one step every 0.1 s starting now. Calling this again starts a second
        /// repeating invoke alongside the first.
        /// </summary>
        public void RemoveHerd()
        {
            removeHerd = true;
            InvokeRepeating("RemoveHerdStep", 0, 0.1f);
        }

        /// <summary>
        /// Runs one more step than the animal count at the start. After one step per animal, the
        /// final step can reach the empty-list branch that destroys the herd.
        /// </summary>
        public void RemoveHerdInstantly()
        {
            removeHerd = true;
            var count = animals.Count;
            for (int i = 0; i <= count; i++)
            {
                RemoveHerdStep();
            }
        }

        #endregion
        
        /// <summary>
        /// Returns a random point near an unoccupied spawnable tile in range by combining the two
        /// methods it calls.
        /// </summary>
        public Vector3 FindSpawnableLocationForAnimal()
        {
            var tiles = GetValidSpawnableGameplayTilesForAnimal();
            return GetValidNewLocationForAnimal(tiles);
        }
        
        public Vector3 GetValidNewLocationForAnimal(List<GameplayTile> validTiles)
        {
            // validTiles must not be empty. Every Get...Tiles method here falls back to at least
            // one tile, and FindRandomPositionForAnimal returns zero before calling with none.
            var tile = validTiles[Random.Range(0, validTiles.Count)];
            // The height comes from the map controller's per-config lookup for this tile.
            float height = MapController.Instance.GetAnimalHeightFromTile(tile, animalConfig);

            // Add small position variation to overlapping animals
            var posVariationX = Random.Range(-0.45f, 0.45f);
            var posVariationZ = Random.Range(-0.45f, 0.45f);
            
            // The offsets are subtracted, but because the range is symmetric about zero the spread
            // is the same as adding them. Example: tile (10, 7) with offsets 0.2 and -0.3 gives
            // (9.8, h, 7.3).
            return new Vector3(tile.X - posVariationX, height, tile.Z - posVariationZ);
        }

        public Vector3 FindRandomPositionForAnimal(Animal animal, FloatRange distance)
        {
            // Candidates are every tile in the herd circle at the requested distance from the
            // animal, with no type or height filtering.
            var tiles = new List<GameplayTile>();
            
            foreach (var tile in GetAllGameplayTilesInHerdRange())
            {
                if (animal.TileIsCorrectDistanceFromAnimal(tile, distance))
                    tiles.Add(tile);
            }
            // With no tile at that distance, zero tells the planning step that no spot was found.
            if (tiles.Count == 0)
                return Vector3.zero;
            return GetValidNewLocationForAnimal(tiles);
        }
        

        
        /// <summary>
        /// Lists territory tiles at the requested distance that the animal can walk on in its
        /// current planning mode. Default mode uses walkable types plus the optional height target;
        /// altmode uses altmode-walkable types with no height check. The animal's current tile is
        /// refreshed first.
        /// </summary>
        public List<GameplayTile> GetValidWalkableTilesInTerritory(Animal animal, FloatRange distance)
        {
            animal.UpdateCurrentTile();
            List<GameplayTile> validTiles = new List<GameplayTile>();
            
            // Use defaults walkables if not on altmode
            if (animal.behaviourController.executionQueue.ComparePlanningBehaviourMode(animalConfig.behaviourSettings.defaultBehaviourMode))
            {
                foreach (var tile in _territory)
                {
                    if (Framework.CollectionExtensions.Contains(animalConfig.walkableTypes, tile.type) && animal.TileIsCorrectDistanceFromAnimal(tile, distance))
                    {
                        if (!animalConfig.behaviourSettings.restrictToHeight || animalConfig.behaviourSettings.heightTarget.InRange(tile.height))
                            validTiles.Add(tile);
                    }
                }
            }
            else            // Use altmode especifics
            {
                foreach (var tile in _territory)
                {
                    if (Framework.CollectionExtensions.Contains(animalConfig.altmodeWalkableTypes, tile.type) && animal.TileIsCorrectDistanceFromAnimal(tile, distance))
                        validTiles.Add(tile);
                }
            }


            // The fallback is the tile under the herd's transform, which may be neither walkable
            // nor at the right distance. Callers therefore always get at least one tile.
            if (validTiles.Count < 1)
            {
                Debug.LogWarning("No valid walkable tiles found for animal placement! Falling back to adding the current tile");
                // This is needed to prevent crashes but it means something is wrong, hopefully won't come up very often

                validTiles.Add(MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z));
            }

            return validTiles;
        }

        /// <summary>
        /// Uses the default walkable types whatever the mode. A ground animal keeps only tiles
        /// whose height equals the surface height of its refreshed current tile, so it stays on one
        /// level; in Air mode any height passes.
        /// </summary>
        public List<GameplayTile> GetValidDefaultWalkableTilesInTerritory(Animal animal, FloatRange distance)
        {
            animal.UpdateCurrentTile();
            List<GameplayTile> validTiles = new List<GameplayTile>();
            foreach (var tile in _territory)
            {
                if (Framework.CollectionExtensions.Contains(animalConfig.walkableTypes, tile.type) && animal.TileIsCorrectDistanceFromAnimal(tile, distance))
                {
                    if (animal.behaviourController.CurrentBehaviourMode == BehaviourMode.Air || 
                        tile.height == MapController.Instance.GetSurfaceHeightFromTile(animal.CurrentTile))
                        validTiles.Add(tile);
                }
            }

            if (validTiles.Count < 1)
            {
                Debug.LogWarning("No valid walkable tiles found for animal placement!");
                // This is needed to prevent crashes but it means something is wrong, hopefully won't come up very often
                validTiles.Add(MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z));
            }

            return validTiles;
        }
        
        /// <summary>
        /// Spawn candidates around the herd's position: spawnable tiles whose surface height
        /// matches the home tile's. Tiles already holding one of this herd's animals are set aside,
        /// and the rest must also meet the height target when that is restricted. Preference order
        /// is free tiles, then occupied ones, then the tile under the herd.
        /// </summary>
        public List<GameplayTile> GetValidSpawnableGameplayTilesForAnimal()
        {
            var validTiles = new List<GameplayTile>();
            var invalidTiles = new List<GameplayTile>();
            var tiles = GetTilesInCircle(AnimalsHandler.Instance.herdRange, MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z));
            
            foreach (var tile in tiles)
            {
                var spawnableHeight =
                    MapController.Instance.GetSurfaceHeightFromTile(tile) == MapController.Instance.GetSurfaceHeightFromTile(homeTile);
                
                if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, tile.type) && spawnableHeight)
                {
                    bool occupied = false;
                    foreach (var animal in animals)
                    {
                        if (animal.CurrentTile == tile)
                        {
                            occupied = true;
                            // Occupied tiles go to the fallback list before the height-target
                            // test, so that list is not filtered by it.
                            invalidTiles.Add(tile);
                            break;
                        }
                    }

                    if (!animalConfig.behaviourSettings.restrictToHeight || animalConfig.behaviourSettings.heightTarget.InRange(tile.height))
                    {
                        if (!occupied)
                            validTiles.Add(tile);
                    }
                }
            }

            if (validTiles.Count < 1)
            {
                Debug.LogWarning("Too few tiles found to spawn animals on unique tiles!");
                // This is needed to prevent crashes but it means something is wrong, hopefully won't come up very often
                if (invalidTiles.Count > 0)
                {
                    return invalidTiles;
                }

                Debug.Log($"No valid tiles found for new {AnimalTypeType}, using default herd position");
                validTiles.Add(MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z));

            }

            return validTiles;
        }

        /// <summary>
        /// Distance-filtered variant. It compares each tile's own height, not its surface height,
        /// with the home tile's surface height, skips the occupancy check, and falls back only to
        /// the tile under the herd.
        /// </summary>
        public List<GameplayTile> GetValidSpawnableGameplayTilesForAnimal(Animal animal, FloatRange distance)
        {
            var validTiles = new List<GameplayTile>();
            var tiles = GetTilesInCircle(AnimalsHandler.Instance.herdRange, MapController.Instance.GetGameplayTile(transform.position.x, transform.position.z));

            foreach (var tile in tiles)
            {
                var spawnableHeight =
                    tile.height == MapController.Instance.GetSurfaceHeightFromTile(homeTile);
                if (Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, tile.type) && animal.TileIsCorrectDistanceFromAnimal(tile, distance)
                                                                && spawnableHeight)
                {
                    if (!animalConfig.behaviourSettings.restrictToHeight || animalConfig.behaviourSettings.heightTarget.InRange(tile.height))
                        validTiles.Add(tile);
                }
            }

            if (validTiles.Count < 1)
            {
                Debug.LogWarning("No valid spawnbable tiles found for animal placement!");
                
                // This is needed to prevent crashes but it means something is wrong, hopefully won't come up very often
                var t = transform.position;
                validTiles.Add(MapController.Instance.GetGameplayTile(t.x, t.z));
                
            }

            return validTiles;
        }

        /// <summary>
        /// Circle of radius herdRange around the tile under the transform, which Init placed on the
        /// home tile.
        /// </summary>
        public List<GameplayTile> GetAllGameplayTilesInHerdRange()
        {
            var t = transform.position;
            return GetTilesInCircle(AnimalsHandler.Instance.herdRange, MapController.Instance.GetGameplayTile(t.x, t.z));
        }

        /// <summary>
        /// Converts the filled circle of grid points into tiles. Points with no tile fail the Unity
        /// object truth test and are dropped, and the HashSet removes repeats. The order of the
        /// returned list follows the set and should not be relied on.
        /// </summary>
        private List<GameplayTile> GetTilesInCircle(int radius, GameplayTile center)
        {
            var tileList = new HashSet<GameplayTile>();
            
            var circleField = CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.X, center.Z));
            foreach (var circleItem in circleField)
            {
                GameplayTile tile = MapController.Instance.GetGameplayTile(circleItem.x, circleItem.y);

                if (tile)
                    tileList.Add(tile);
            }

            return tileList.ToList();
        }

        
        /// <summary>
        /// Detects tile-type changes in the territory; later calls need the detector that a
        /// first-setup call builds. On the first changed tile, a still-valid home tile rebuilds the
        /// territory and ends the scan, while an invalid one starts removal and the scan goes on.
        /// The path-node window is built only on first setup and stays centred on the unchanged
        /// home tile.
        /// </summary>
        public void CheckForTerritoryUpdate(bool firstSetup = false)
        {
            var tiles = GetAllGameplayTilesInHerdRange();
            
            if (!firstSetup)
            {
                foreach (var tile in _territory)
                {
                    var position = new Vector2Int(tile.X, tile.Z);
                    // Every territory tile has a detector entry, because UpdateTerritory builds
                    // both from the same list.
                    if (_tileChangeDetector[position] != tile.type)
                    {
                        if (AnimalsHandler.Instance.CheckTileForAnimalValidity(_animalTypeType, animalConfig, homeTile))
                        {
                            UpdateTerritory(tiles);
                            break;
                        }
                        else
                        {
                            RemoveHerd();
                        }
                    }
                }
            }
            else
            {
                if (AnimalsHandler.Instance.CheckTileForAnimalValidity(_animalTypeType, animalConfig, homeTile))
                {
                    UpdateTerritory(tiles);
                    // This runs only on first setup. Every pathfinding method below reads the
                    // window and the A* object it creates.
                    SetHerdPathNodes();
                }
                else
                {
                    RemoveHerd();
                }
            }
        }

        /// <summary>
        /// Territory is every tile in range that is walkable or spawnable, plus altmode-walkable
        /// tiles when the config has an altmode. A tile that is in both groups is added once.
        /// </summary>
        public void UpdateTerritory(List<GameplayTile> possibleTiles)
        {
            _territory = possibleTiles.Where(x => Framework.CollectionExtensions.Contains(animalConfig.walkableTypes, x.type) || Framework.CollectionExtensions.Contains(animalConfig.spawnableTypes, x.type)).ToList();

            if (animalConfig.hasAltmode)
            {
                _territory.AddRange(possibleTiles.Where(x => Framework.CollectionExtensions.Contains(animalConfig.altmodeWalkableTypes, x.type)).Except(_territory).ToList());
            }

            // The detector is rebuilt from scratch so its keys match the new territory exactly.
            _tileChangeDetector = new Dictionary<Vector2Int, Type>();
            foreach (var tile in _territory)
            {
                _tileChangeDetector.Add(new Vector2Int(tile.X, tile.Z), tile.type);
            }
        }

        #region Movement Pathfinding

        /// <summary>
        /// Ground path: A* over the herd's node window, then a cubic spline through the nodes.
        /// Returns null when the search returns null.
        /// </summary>
        public Spline GetMovementPathSpline(Animal animal, Vector3 startPos, Vector3 endPos)
        {
            var animalPathNodes = GetAStarAnimalPath(animal, startPos, endPos);

            return GetPathSpline(animal, startPos, animalPathNodes);
        }
        /// <summary>
        /// The spline has one point per node, and point 0 is the exact start position. Each even
        /// interior index takes the midpoint of its two neighbours, which cuts corners; odd indices
        /// and the last node keep their node positions. Heights come from each index's own node
        /// tile. Example: five nodes give start, n1, mid(n1, n3), n3, n4.
        /// </summary>
        private Spline GetPathSpline(Animal animal, Vector3 startPos, LinkedList<PathNode> pathNodes)
        {
            if (pathNodes == null)
                return null;

            var points = pathNodes.ToArray();
            var spline = new Spline(Spline.Type.Cubic);

            var pathLength = points.Length;
            spline.points = new SplinePoint[pathLength];

            var splineSize = spline.points.Length;
            spline.points[0] = new SplinePoint(startPos);
            for (int i = 1; i < splineSize; i++)
            {
                var heightMod = MapController.Instance.GetAnimalHeightFromTile(points[i].tile, AnimalsPrefabHolder.Instance.animalConfigs[animal.AnimalTypeType]);
                if (i % 2 == 0 && i + 1 < splineSize)
                {
                    var p1 = new Vector3(points[i - 1].pos.x, heightMod, points[i - 1].pos.z);
                    var p2 = new Vector3(points[i + 1].pos.x, heightMod, points[i + 1].pos.z);
                    spline.points[i] = new SplinePoint(Vector3.Lerp(p1, p2, 0.5f));
                }
                else
                {
                    spline.points[i] = new SplinePoint(new Vector3(points[i].pos.x, heightMod, points[i].pos.z));
                }

                spline.points[i].normal = Vector3.up;
                spline.points[i].size = 1f;
                spline.points[i].color = Color.yellow;
            }

            return spline;
        }

        /// <summary>
        /// The start snaps to the nearest node even if that node is unwalkable; the end snaps to
        /// the nearest walkable node. Node indices are shifted by the window offsets into A*'s
        /// local coordinates.
        /// </summary>
        private LinkedList<PathNode> GetAStarAnimalPath(Animal animal, Vector3 startPos, Vector3 endPos)
        {
            var startNode = GetClosestNodeToPosition(startPos);
            var endNode = GetClosestWalkableNodeToPosition(animal, endPos);

            return aStar.Search(
                new Vector2Int(startNode.index.x - pathXOffset, startNode.index.y - pathYOffset), 
                new Vector2Int(endNode.index.x - pathXOffset, endNode.index.y - pathYOffset),
                new AnimalPathContext(animal)
                );
        }


        #region AnimalTurnPath

        /// <summary>
        /// Ground turn from the end of the animal's queued movement. It runs from the last sample
        /// through a point turnLength ahead and a point turnLength ahead and to the side, ending at
        /// the walkable node nearest the target. GetUpdatedTurnSpline then cuts it short once it
        /// faces the target.
        /// </summary>
        public Spline GetAnimalTurnPath(Animal animal, bool turnLeft = false)
        {
            var turnLength = animal.behaviourController.GetTurnLength();
            var lastSample = animal.behaviourController.GetLastSplineSampleInExecutionQueue();
            var turnRef = GetTurnRef(lastSample, turnLength, turnLeft);
            var spline = GenerateTurnSpline(lastSample.position, lastSample.position + lastSample.forward * turnLength, GetClosestWalkableNodeToPosition(animal, animal.behaviourController.targetPosition).pos, turnRef);

            if (spline == null)
                return null;

            spline = GetUpdatedTurnSpline(spline, animal.behaviourController.targetPosition);
            return spline;
        }
        
        /// <summary>
        /// Air version of the turn. The end is the raw target position, and the path goes through
        /// GetAirTurnPath's height ramp and reservation check before trimming.
        /// </summary>
        public Spline GetAnimalAirTurnPath(Animal animal, bool turnLeft = false)
        {
            var turnLength = animal.behaviourController.GetTurnLength();
            var lastSample = animal.behaviourController.GetLastSplineSampleInExecutionQueue();
            var turnRef = GetTurnRef(lastSample, turnLength, turnLeft);
            var spline = GetAirTurnPath(animal, lastSample.position, lastSample.position + lastSample.forward * turnLength, turnRef, animal.behaviourController.targetPosition);

            
            if (spline == null)
            {
                Debug.Log("GetAnimalAirTurnPath is about to return a null spline");
                return null;
            }
            
            spline = GetUpdatedTurnSpline(spline, animal.behaviourController.targetPosition);
            
            return spline;
        }

        /// <summary>
        /// With a turn point the spline runs start, forward reference, turn point, midpoint of turn
        /// and end, then end. Without one it runs start, forward reference, end.
        /// </summary>
        public Spline GenerateTurnSpline(Vector3 startPos, Vector3 startRef, Vector3 endPos, Vector3? turnRef = null)
        {
            var spline = new Spline(Spline.Type.Cubic);
            if (turnRef != null)
            {
                var turnPos = turnRef.Value;
                spline.points = new SplinePoint[5];
                spline.points[0] = new SplinePoint(startPos);
                spline.points[1] = new SplinePoint(startRef);
                spline.points[2] = new SplinePoint(turnPos);
                spline.points[3] = new SplinePoint(Vector3.Lerp(turnPos, endPos, 0.5f));
                spline.points[4] = new SplinePoint(endPos);
            }
            else
            {
                spline.points = new SplinePoint[3];
                spline.points[0] = new SplinePoint(startPos);
                spline.points[1] = new SplinePoint(startRef);
                spline.points[2] = new SplinePoint(endPos);
            }

            return spline;
        }

        /// <summary>
        /// Samples the spline in steps of 0.1 and, once past 0.3, looks for the first sample facing
        /// the target. A y value between -0.2 and turnSharpnessTolerance counts as facing. The
        /// samples up to that point become a new spline, kept only if its length is above zero. If
        /// no sample qualifies, the original spline is returned.
        /// </summary>
        public Spline GetUpdatedTurnSpline(Spline spline, Vector3 targetPosition)
        {
            var splineSamples = new List<SplineSample>();
            for (double percent = 0; percent < 1; percent += 0.1)
            {
                var sample = spline.Evaluate(percent);
                splineSamples.Add(sample);
                
                if (percent > 0.3)
                {
                    // Both vectors are unit length, so when both are horizontal y is the sine of
                    // the angle between them, with its sign giving the side. Example: 0.2 is about
                    // 11.5 degrees.
                    var angle = Vector3.Cross((targetPosition - sample.position).normalized, sample.forward);
                    if (angle.y > -0.2f && angle.y < turnSharpnessTolerance)
                    {
                        var newSpline = new Spline(spline.type);
                        newSpline.points = new SplinePoint[splineSamples.Count];
                    
                        for (int i = 0; i < splineSamples.Count; i++)
                        {
                            newSpline.points[i] = new SplinePoint(splineSamples[i].position);
                        }

                        if (newSpline.CalculateLength(0, 1, 1) > 0)
                        {
                            spline = newSpline;
                            break;
                        }
                    }
                }
            }

            return spline;
        }

        /// <summary>
        /// Returns the point turnLength ahead and turnLength to the right, or to the left when
        /// turnLeft is set. Example: turnLength 2 at the origin, facing +Z with right as +X, gives
        /// (2, 0, 2), or (-2, 0, 2) when turning left.
        /// </summary>
        private Vector3 GetTurnRef(SplineSample sample, float turnLength, bool turnLeft)
        {
            return !turnLeft
                ? sample.position + sample.forward * turnLength + sample.right * turnLength
                : sample.position + sample.forward * turnLength + (-sample.right * turnLength);
        }

        #endregion

        #region AnimalAirTurnPath

        /// <summary>
        /// Builds six control points at the start height: start, halfway to startRef, startRef,
        /// turnRef, halfway to the end, and end. Heights are then ramped from the start to the
        /// target's height. The path is swapped for a backup if it crosses another animal's
        /// reservation.
        /// </summary>
        public Spline GetAirTurnPath(Animal animal, Vector3 startPos, Vector3 startRef, Vector3 turnRef, Vector3 endPos)
        {
            var endAdjustedPos = new Vector3(endPos.x, startPos.y, endPos.z);

            var spline = new Spline(Spline.Type.Cubic);

            spline.points = new SplinePoint[6];
            spline.points[0] = new SplinePoint(startPos);
            spline.points[1] = new SplinePoint(Vector3.Lerp(startPos, startRef, 0.5f));
            spline.points[2] = new SplinePoint(startRef);
            spline.points[3] = new SplinePoint(turnRef);
            spline.points[4] = new SplinePoint(Vector3.Lerp(turnRef, endAdjustedPos, 0.5f));
            spline.points[5] = new SplinePoint(endAdjustedPos);


            spline = GetSplineWithHeightChange(spline, startPos.y, endPos.y);
            
            return  ValidateAirPath(animal, spline) ? spline : GetBackupAirPath(animal, spline);
        }

        /// <summary>
        /// Straight air path. Its end is first flattened to the start height so that
        /// GetSplineWithHeightChange can ramp it.
        /// </summary>
        public Spline GetAirPath(Animal animal, Vector3 startPos, Vector3 endPos)
        {
            // A start at the origin is only logged; the path is still built.
            if (startPos == Vector3.zero)
                Debug.Log("What's going on here??");
            
            var spline = new Spline(Spline.Type.Cubic);
            spline.points = new SplinePoint[2];
            spline.points[0] = new SplinePoint(startPos);
            spline.points[1] = new SplinePoint(new Vector3(endPos.x, startPos.y, endPos.z));
            
            spline = GetSplineWithHeightChange(spline, startPos.y, endPos.y);
            
            return  ValidateAirPath(animal, spline) ? spline : GetBackupAirPath(animal, spline);
        }
        
        /// <summary>
        /// Changes and returns the same spline. Each control point's height is the start height
        /// plus the difference times the percent Evaluate reports for i/(n-1). Example: six points
        /// ramping from 2 to 12, with reported percents 0, 0.2, up to 1, give heights 2, 4, 6, 8,
        /// 10, 12.
        /// </summary>
        public Spline GetSplineWithHeightChange(Spline original, float startHeight, float endHeight)
        {
            var heightDif = endHeight - startHeight;
            for (int i = 0; i < original.points.Length; i++)
            {
                float p = (float)original.Evaluate((double)i / (original.points.Length - 1)).percent;
                original.points[i].position = new Vector3(original.points[i].position.x, startHeight + (heightDif * p), original.points[i].position.z);
            }

            return original;
        }
        

        /// <summary>
        /// Tries offsets of 0, 0.25, 0.5, 0.75 and 1.0, each first upward and then downward (so
        /// zero is tried twice), and returns the first path that clears reservations. If none does,
        /// the last one tried, 1.0 lower, is returned without validation.
        /// </summary>
        public Spline GetBackupAirPath(Animal animal, Spline oldPath)
        {
            var bestPath = new Spline(Spline.Type.Cubic);
            
            // Adjust the path until we find a valid one
            for (int i = 0; i < 5; i++)
            {
                bestPath = GetAirPathAdjustedHeight(oldPath, 0.25f * i);

                if (ValidateAirPath(animal, bestPath))
                {
                    return bestPath;
                }

                bestPath = GetAirPathAdjustedHeight(oldPath, -0.25f * i);

                if (ValidateAirPath(animal, bestPath))
                {
                    return bestPath;
                }
            }

            return bestPath;
        }

        /// <summary>
        /// Keeps the old path's endpoints and shifts the points sampled at 0.2 and 0.8 by
        /// heightDifference. Point 1 sits halfway from the start to the first shifted point, and
        /// point 3 three quarters of the way from that point to the second.
        /// </summary>
        public Spline GetAirPathAdjustedHeight(Spline oldPath, float heightDifference)
        {
            var spline = new Spline(Spline.Type.Cubic);

            spline.points = new SplinePoint[6];
            spline.points[0] = new SplinePoint(oldPath.EvaluatePosition(0));
            
            spline.points[5] = new SplinePoint(oldPath.EvaluatePosition(1.0));
            
            var startTurnRef = oldPath.EvaluatePosition(0.2);
            var p1 = new Vector3(startTurnRef.x, startTurnRef.y + heightDifference, startTurnRef.z);
            spline.points[1] = new SplinePoint(Vector3.Lerp(spline.points[0].position, p1, 0.5f));
            spline.points[2] = new SplinePoint(p1);

            var turnRef = oldPath.EvaluatePosition(0.8);
            var p2 = new Vector3(turnRef.x, turnRef.y + heightDifference, turnRef.z);
            spline.points[3] = new SplinePoint(Vector3.Lerp(spline.points[2].position, p2, 0.75f));
            spline.points[4] = new SplinePoint(p2);
            
            return spline;
        }
        
        /// <summary>
        /// Walks the path in steps equal to the radius of the air-reservation prefab's sphere
        /// collider, testing a sphere of that radius at each step. Any active reservation owned by
        /// another animal fails the path; the animal's own reservations are ignored. Example:
        /// length 10 and radius 0.5 give 20 steps and 21 tests, at fractions 0, 0.05, up to 1.
        /// </summary>
        public bool ValidateAirPath(Animal animal, Spline path)
        {
            float pathLength = path.CalculateLength(0, 1, 1f);

            float increment = AnimalsHandler.Instance.airPositionReservationPrefab.GetComponent<SphereCollider>().radius;

            int incrementCount = Mathf.CeilToInt(pathLength / increment);

            for (int i = 0; i <= incrementCount; i++)
            {
                double percentage = increment * i / pathLength;

                var colliders = Physics.OverlapSphere(path.EvaluatePosition(percentage), increment);
                foreach (var collider in colliders)
                {
                    var airReservation = collider.GetComponent<AnimalAirReservation>();
                    if (airReservation && airReservation.IsActive && airReservation.animal != animal)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Samples every 0.2 along the spline. Each point must lie inside the map and within twice
        /// herdRange of the home tile on both axes, the box the path-node window covers. Its
        /// nearest node must also be walkable in the given context.
        /// </summary>
        public bool ValidatePath(AnimalPathContext animal, Spline path)
        {
            for (var i = 0.0; i < 1; i+= 0.2)
            {
                var position = path.EvaluatePosition(i);

                if (position.x < 0 || position.x > MapController.Instance.MapState.size)
                    return false;
                
                if (position.x < homeTile.X - AnimalsHandler.Instance.herdRange * 2 || position.x > homeTile.X + AnimalsHandler.Instance.herdRange * 2)
                    return false;

                if (position.z < 0 || position.z > MapController.Instance.MapState.size)
                    return false;

                if (position.z < homeTile.Z - AnimalsHandler.Instance.herdRange * 2 || position.z > homeTile.Z + AnimalsHandler.Instance.herdRange * 2)
                    return false;

                var pathTile = GetClosestNodeToPosition(position);
                if (pathTile.IsWalkable(animal) == false)
                    return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Nearest node by rounding and clamping, whether walkable or not.
        /// </summary>
        public PathNode GetClosestNodeToPosition(Vector3 position)
        {
            return GetPathNodeFromPosition(position);
        }

        /// <summary>
        /// Gets the Path node in the array that is closest to the input position and is walkable, if the node
        /// closest to the position is not walkable it finds the closest one that is.
        /// </summary>
        public PathNode GetClosestWalkableNodeToPosition(Animal animal, Vector3 position)
        {
            // When the nearest node is not walkable, this falls back to searching around it.
            var pathNode = GetPathNodeFromPosition(position);
            if (pathNode.IsWalkable(new AnimalPathContext(animal)))
                return pathNode;

            // The node's index minus the window offsets gives its local coordinates, the same
            // conversion GetAStarAnimalPath uses.
            return IterateThroughNodesToFindClosestWalkable(animal, pathNode.index.x - pathXOffset, pathNode.index.y - pathYOffset);
        }


        /// <summary>
        /// At each distance k from 1 up to one less than the window width, tests eight nodes in a
        /// fixed order and returns the first walkable one. The order is +x, +y, -x, -y, then the
        /// diagonals +x+y, -x-y, +x-y, -x+y, and nodes between these rays are not tested. If none
        /// is found, the animal is told to remove itself and the node at its position is still
        /// returned.
        /// </summary>
        private PathNode IterateThroughNodesToFindClosestWalkable(Animal animal, int x, int y)
        {
            AnimalPathContext ctx = new AnimalPathContext(animal);
            for (int k = 1; k < _pathNodesInTerritory.GetLength(0); k++)
            {
                if (x + k < _pathNodesInTerritory.GetLength(0) && _pathNodesInTerritory[x + k, y].IsWalkable(ctx))
                    return _pathNodesInTerritory[x + k, y];

                if (y + k < _pathNodesInTerritory.GetLength(1) && _pathNodesInTerritory[x, y + k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x, y + k];

                if (x - k >= 0 && _pathNodesInTerritory[x - k, y].IsWalkable(ctx))
                    return _pathNodesInTerritory[x - k, y];

                if (y - k >= 0 && _pathNodesInTerritory[x, y - k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x, y - k];

                // Diagonals
                if (x + k < _pathNodesInTerritory.GetLength(0) && y + k < _pathNodesInTerritory.GetLength(1) &&
                    _pathNodesInTerritory[x + k, y + k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x + k, y + k];

                if (x - k >= 0 && y - k >= 0 && _pathNodesInTerritory[x - k, y - k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x - k, y - k];

                if (x + k < _pathNodesInTerritory.GetLength(0) && y - k >= 0 &&
                    _pathNodesInTerritory[x + k, y - k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x + k, y - k];

                if (x - k >= 0 && y + k < _pathNodesInTerritory.GetLength(1) &&
                    _pathNodesInTerritory[x - k, y + k].IsWalkable(ctx))
                    return _pathNodesInTerritory[x - k, y + k];
            }
            
            animal.RemoveAnimal();

            // The algorithm has failed to find a walkable tile, remove the animal and return their position.
            return GetPathNodeFromPosition(animal.transform.position);
        }

        /// <summary>
        /// Converts a world position to a local node index: multiply by nodesPerTile, subtract the
        /// window offset, round, then clamp into the window. Example: nodesPerTile 2, pathXOffset 4
        /// and x 13.3 give 26.6 - 4 = 22.6, so index 23. Positions outside the window return its
        /// edge node.
        /// </summary>
        private PathNode GetPathNodeFromPosition(Vector3 position)
        {
            float fNodeX = position.x * nodesPerTile;
            float fNodeY = position.z * nodesPerTile;

            fNodeX -= pathXOffset;
            float fNodeZ = fNodeY - pathYOffset;
            int xPos = Mathf.RoundToInt(fNodeX);
            int yPos = Mathf.RoundToInt(fNodeZ);

            if (xPos < 0)
                xPos = 0;
            else if (xPos > _pathNodesInTerritory.GetLength(0) - 1)
                xPos = _pathNodesInTerritory.GetLength(0) - 1;

            if (yPos < 0)
                yPos = 0;
            else if (yPos > _pathNodesInTerritory.GetLength(1) - 1)
                yPos = _pathNodesInTerritory.GetLength(1) - 1;

            return _pathNodesInTerritory[xPos, yPos];
        }

        /// <summary>
        /// Copies references to the shared grid's nodes for a window of home ± 2·herdRange tiles,
        /// converted to node units and clamped at zero and at the grid size, then builds A* over
        /// that window. Example: home X 10, herdRange 4 and nodesPerTile 2 give distance 8, offset
        /// (10-8)*2 = 4, end 18*2 = 36, width 32. With home X 5, 5-8 is negative, so the offset is
        /// 0 and the end is 26.
        /// </summary>
        public void SetHerdPathNodes()
        {
            var nodes = AnimalsHandler.Instance.pathNodes;
            nodesPerTile = AnimalsHandler.Instance.nodesPerTile;
            var distance = AnimalsHandler.Instance.herdRange * 2;

            // HerdRange * 2 assures it covers enough to end in the @ symbol

            if (homeTile.X - distance >= 0)
                pathXOffset = (homeTile.X - distance) * nodesPerTile;
            else
            {
                pathXOffset = 0;
            }

            endIndexX = (homeTile.X + distance) * nodesPerTile;
            if (endIndexX > nodes.GetLength(0)) endIndexX = nodes.GetLength(0);

            if (homeTile.Z - distance >= 0)
                pathYOffset = (homeTile.Z - distance) * nodesPerTile;
            else
            {
                pathYOffset = 0;
            }

            endIndexY = (homeTile.Z + distance) * nodesPerTile;
            if (endIndexY > nodes.GetLength(1)) endIndexY = nodes.GetLength(1);

            // Window size is end minus offset on each axis, and local [0,0] is shared
            // [pathXOffset, pathYOffset].
            var pathArea = new PathNode[(endIndexX - pathXOffset), (endIndexY - pathYOffset)];

            for (var x = 0; x < (endIndexX - pathXOffset); x++)
            {
                for (var y = 0; y < (endIndexY - pathYOffset); y++)
                {
                    var nX = pathXOffset + x;
                    var nY = pathYOffset + y;

                    pathArea[x, y] = nodes[nX, nY];
                }
            }

            // Assign path nodes
            _pathNodesInTerritory = pathArea;

            var uBound0 = pathArea.GetUpperBound(0);
            var uBound1 = pathArea.GetUpperBound(1);
            // Draws a small magenta cross at every non-null node for two seconds, shown in the
            // editor's scene view.
            for (var i = pathArea.GetLowerBound(0); i <= uBound0; i++)
            {
                for (var j = pathArea.GetLowerBound(1); j <= uBound1; j++)
                {
                    // Continue going through all the nodes.
                    var c = pathArea[i, j];
                    if (c == null)
                        continue;

                    MapController.Instance.GetSurfaceHeightFromTile(c.tile);
                    var po = c.pos;

                    var debugLines = new List<Vector3>();
                    debugLines.Add(po - Vector3.forward * .1f);
                    debugLines.Add(po - Vector3.back * .1f);
                    debugLines.Add(po - Vector3.left * .1f);
                    debugLines.Add(po - Vector3.right * .1f);
                    foreach (var l in debugLines) Debug.DrawLine(po, l, Color.magenta, 2.0f);
                }
            }

            // Assign astar object to use path only with newly assigned path nodes
            aStar = new SpatialAStar<PathNode, AnimalPathContext>(_pathNodesInTerritory);
        }
    }
}
