/*
 * Holds a square tile grid flattened into one array, a parallel array of the types left beneath
 * covered tiles, and a dictionary that maps every footprint coordinate to its building. Tile edits
 * go through ChangeTileTo and the Update methods, which stamp the command on the tile and keep the
 * cached type counts and radioactivity total in step. Serialize saves each distinct building as
 * JSON and mirrors the beacon set into a list. Deserialize rebuilds the dictionary from those
 * strings, calls Load on each building, rebuilds LoadingPorts and recounts. GetCopyOfState
 * deep-copies tiles but shares Building instances, and PostCopy then hands the game state to every
 * tile.
 */
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier3;
using System.Collections.Generic;
using Model.Commands;
using System;
using Newtonsoft.Json;
using Utils;
using System.Linq;
using System.Diagnostics;

namespace Model.State
{
    [System.Serializable]
    public class MapState
    {
        /// <summary>
        /// Side length of the grid, so map and typesBeneath both hold size*size entries.
        /// </summary>
        public int size;
        /// <summary>
        /// Flattened with index x*size+z; with size 4, tile (1,2) sits at index 6.
        /// </summary>
        public Tile[] map;
        public Type[] typesBeneath;

        public UnityEngine.Vector2 seed;

        [System.Serializable]
        public struct BuildingInstantiationData
        {
            /// <summary>
            /// Use negative numbers to declare size as nexus size
            /// </summary>
            public Type type;
            public int x;
            public int z;
            public int size;

            public BuildingInstantiationData(Type type, int x, int z)
            {
                this.type = type;
                this.x = x;
                this.z = z;
                // Defaults size to -1, the negative value the comment on type describes.
                size = -1;
            }
            public BuildingInstantiationData(Type type, int x, int z, int size)
            {
                this.type = type;
                this.x = x;
                this.z = z;
                this.size = size;
            }
        }

        // Used for generating structs on new maps
        public List<BuildingInstantiationData> buildingsToInstantiateOnLoad;

        // Used for generating lakes on new maps
        public List<UnityEngine.Vector2Int> tilesToReplaceWithLake;

        /// <summary>
        /// A multi-tile building is stored under every coordinate it covers, so this dictionary can
        /// hold the same instance many times. It is rebuilt by Deserialize.
        /// </summary>
        [System.NonSerialized]
        private Dictionary<UnityEngine.Vector2Int, Building> _buildings;

        /// <summary>
        /// Returns the live dictionary rather than a copy, so edits made through it skip
        /// LoadingPorts and the removal logic.
        /// </summary>
        public Dictionary<UnityEngine.Vector2Int, Building> BuildingsDict { get { return _buildings; } }


        /// <summary>
        /// Buildings listed here still sit in the dictionary but are left out of Buildings and
        /// therefore out of Serialize. Only GetCopyOfState allocates the set, so
        /// AddBuildingToTempRemovedArray needs a state produced by that method.
        /// </summary>
        [System.NonSerialized]
        private HashSet<Building> _tempRemovedArray;

        [UnityEngine.SerializeField]
        private List<string> buildingsSerialised;

        /// <summary>
        /// Builds a new set on each call, so a multi-tile building appears once. Null entries and
        /// temporarily removed buildings are skipped.
        /// </summary>
        public HashSet<Building> Buildings { get { return new HashSet<Building>(_buildings.Values.Where(b => b != null && (_tempRemovedArray == null || !_tempRemovedArray.Contains(b)))); } }

        // Need to keep track of recycling beacons to ensure planet killers aren't created directly above them
        public HashSet<UnityEngine.Vector2Int> RecyclingBeaconCoords;

        /// <summary>
        /// Filled from RecyclingBeaconCoords in Serialize and read back in Deserialize.
        /// </summary>
        [UnityEngine.SerializeField]
        private List<UnityEngine.Vector2Int> serializedRecyclingBeaconCoords;

        /// <summary>
        /// Kept in sync by RemoveBuildingAt and rebuilt by Deserialize from building types.
        /// AddBuilding does not add to it.
        /// </summary>
        [System.NonSerialized]
        public HashSet<LoadingPort> LoadingPorts;

        [System.NonSerialized]
        private Dictionary<Type, int> _countsOfTypes;

        [System.NonSerialized]
        private int _radCount;

        /// <summary>
        /// Types that never appeared return 0. The cache must already be built, which the tile
        /// constructor, GetCopyOfState and Deserialize do.
        /// </summary>
        public int CountOfType(Type t)
        {
            if (!_countsOfTypes.ContainsKey(t))
            {
                return 0;
            }
            return _countsOfTypes[t];
        }
        public int RadCount { get { return _radCount; } }

        /// <summary>
        /// The size is taken from the first dimension, so the input is treated as square.
        /// </summary>
        public MapState(Tile[,] tiles, UnityEngine.Vector2 seed)
        {
            this.LoadingPorts = new HashSet<LoadingPort>();

            this.RecyclingBeaconCoords = new HashSet<UnityEngine.Vector2Int>();

            this.seed = seed;

            size = tiles.GetLength(0);
            map = new Tile[size * size];

            typesBeneath = new Type[size * size];

            for (int x = 0; x < size; ++x)
            {
                for (int z = 0; z < size; ++z)
                {
                    map[x * size + z] = tiles[x, z];
                }
            }
            _buildings = new Dictionary<UnityEngine.Vector2Int, Building>();

            SetCachedCounts();

        }

        // For deserialization
        public MapState()
        {
        }

        /// <summary>
        /// Each tile is cloned through Tile's copy constructor, and typesBeneath is copied entry by
        /// entry. The dictionaries and sets are new containers holding the same Building and
        /// LoadingPort instances, so both states share those objects.
        /// </summary>
        public MapState GetCopyOfState()
        {
            MapState copy = new MapState();

            copy.size = this.size;
            copy.map = new Tile[this.size * this.size];

            copy.typesBeneath = new Type[this.size * this.size];
            for (int x = 0; x < this.size; ++x)
            {
                for (int z = 0; z < this.size; ++z)
                {
                    copy.map[x * this.size + z] = new Tile(this.map[x * this.size + z]);
                    copy.typesBeneath[x * this.size + z] = this.typesBeneath[x * this.size + z];
                }
            }

            copy._buildings = new Dictionary<UnityEngine.Vector2Int, Building>(this._buildings);

            // The copy starts with nothing hidden.
            copy._tempRemovedArray = new HashSet<Building>();

            copy.LoadingPorts = new HashSet<LoadingPort>(this.LoadingPorts);

            copy.RecyclingBeaconCoords = new HashSet<UnityEngine.Vector2Int>(this.RecyclingBeaconCoords);

            if (tilesToReplaceWithLake != null)
            {
                copy.tilesToReplaceWithLake = new List<UnityEngine.Vector2Int>(this.tilesToReplaceWithLake);
            }

            copy.seed = this.seed;

            // NOTE: Doing this because cached counts won't be serialized.
            if (_countsOfTypes != null)
            {
                copy._countsOfTypes = new Dictionary<Type, int>(this._countsOfTypes);
                copy._radCount = this._radCount;
            }
            else
            {
                this.SetCachedCounts();
            }

            return copy;
        }

        /// <summary>
        /// Passes the game state to every tile.
        /// </summary>
        public void PostCopy(GameState gameState)
        {
            foreach (Tile tile in this.map)
            {
                tile.PostCopy(gameState);
            }
        }

        public Tile GetTile(UnityEngine.Vector2Int p)
        {
            return GetTile(p.x, p.y);
        }

        /// <summary>
        /// Out-of-range coordinates return null instead of throwing, so callers probing neighbours
        /// must null-check; with size 4, GetTile(-1,2) and GetTile(4,0) are both null.
        /// </summary>
        public Tile GetTile(int x, int z)
        {
            // should only be null indexing if we're looking left, right, up, or down offset of immediate highlighted tile, and since center tile is necissarily confirmed to be valid, we know at least one of the offsets must be valid
            if (x < 0 || x >= size || z < 0 || z >= size)
            {
                return null;
            }
            return map[x * size + z];
        }


        /// <summary>
        /// Unlike GetTile, out-of-range coordinates throw here. A missing typesBeneath array logs
        /// an error and falls back to Wasteland.
        /// </summary>
        public Type GetTypeBeneath(int x, int z)
        {
            if (x < 0 || x >= size || z < 0 || z >= size)
            {
                throw new IndexOutOfRangeException();
            }
            if (typesBeneath != null)
            {
                return typesBeneath[x * size + z];
            }

            UnityEngine.Debug.LogError("Why are we here?? " + x + "," + z);
            return Type.Wasteland;
        }

        /// <summary>
        /// Records what TileRules says should stay beneath the covered tile, given the old type and
        /// the covering type.
        /// </summary>
        private void SetTypeBeneath(int x, int z, Type typeAbove, Type typeBeneath)
        {
            typesBeneath[x * size + z] = TileRules.GetTypeToPutBeneathWhenCovered(typeBeneath, typeAbove);
        }


        /// <summary>
        /// There is no bounds check. A currency-generating type on a radioactive tile is refused
        /// silently, and then neither the tile nor the counts change. The from value comes from the
        /// caller, not from the tile.
        /// </summary>
        public void ChangeTileTo(int x, int z, Type from, Type to, Command c = null)
        {
            int index = x * size + z;

            // Special logic to enforce no radioactive currency tiles
            if (to.WillGenerateCurrency() && map[index].radioactivity > 0)
            {
                return;
            }

            map[index].type = to;
            map[index].oldType = @from;
            map[index].lastModifiedBy = c;
            // The tile is ideal only when a command is given and its building reports an Ideal
            // climate range.
            map[index].isIdeal = c != null && c.building is IHasClimateEffectivenessRange b && b.ClimateRange == ClimateEffectivenessRange.Ideal;
            map[index].ClearIdealDirty();

            // Only covering types overwrite typesBeneath; otherwise the earlier entry stays.
            if (to.CoversTile())
            {
                SetTypeBeneath(x, z, to, from);
            }

            // For example, changing Grass to Forest with counts Grass 5 and Forest 2 leaves Grass
            // 4 and Forest 3.
            UpdateCachedCounts(from, to);

            map[index].MarkAnimalGroupsTerritoryDirty();
        }

        /// <summary>
        /// Sets the height and stamps the command; the cached counts are untouched.
        /// </summary>
        public void ChangeHeightTo(int x, int z, int from, int to, Command c)
        {
            map[x * size + z].height = to;
            map[x * size + z].lastModifiedBy = c;
        }

        public void ChangeConcreteHeightTo(int x, int z, int to, Command c)
        {
            map[x * size + z].concreteHeight = to;
            map[x * size + z].lastModifiedBy = c;
        }

        public void UpdatePipe(int x, int z, int to, Command c)
        {
            map[x * size + z].isPipe = to;
            map[x * size + z].lastModifiedBy = c;
        }

        /// <summary>
        /// A positive value is added to the running total as given. Zero or a negative value
        /// subtracts the tile's previous amount before it is overwritten; clearing a tile at 3 when
        /// the total is 10 leaves 7.
        /// </summary>
        public void UpdateRadioactivity(int x, int z, int to, Command c)
        {
            if (to > 0)
            {
                _radCount += to;
            }
            else
            {
                _radCount -= map[x * size + z].radioactivity;
            }

            map[x * size + z].radioactivity = to;
            map[x * size + z].lastModifiedBy = c;

        }

        public void UpdateIsOnFire(int x, int z, int to, Command c)
        {
            // Only 1 sets the fire flag; any other value clears it.
            map[x * size + z].isOnFire = to == 1;
            map[x * size + z].lastModifiedBy = c;
        }

        /// <summary>
        /// Full pass over every tile, so the cost grows with size squared. Only positive
        /// radioactivity adds to the total.
        /// </summary>
        private void SetCachedCounts()
        {
            _countsOfTypes = new Dictionary<Type, int>();
            _radCount = 0;
            foreach (Tile tile in map)
            {
                if (!_countsOfTypes.ContainsKey(tile.type))
                {
                    _countsOfTypes[tile.type] = 0;
                }
                _countsOfTypes[tile.type]++;

                if (tile.radioactivity > 0)
                {
                    _radCount += tile.radioactivity;
                }
            }
        }

        /// <summary>
        /// The target entry is created at zero so the increment cannot miss a key. The source is
        /// decremented only if it is tracked, so an unseen type never gets an entry of -1.
        /// </summary>
        private void UpdateCachedCounts(Type from, Type to)
        {
            if (!_countsOfTypes.ContainsKey(to))
            {
                _countsOfTypes[to] = 0;
            }
            if (_countsOfTypes.ContainsKey(from))
            {
                _countsOfTypes[from]--;
            }
            _countsOfTypes[to]++;
        }

        /// <summary>
        /// Recounts from scratch, for tiles edited without ChangeTileTo.
        /// </summary>
        public void RefreshCache()
        {
            SetCachedCounts();
        }

        /// <summary>
        /// Writes the building under each footprint coordinate; a 2x3 footprint at (4,5) covers x
        /// 4–5 and z 5–7. Buildings it overwrites are gathered into a set, so each gets
        /// RunWhenRemovedPlacementLogic once, after every tile is written.
        /// </summary>
        public void AddBuilding(Building building)
        {
            HashSet<Building> buildingsToRunRemovePlacementLogic = new HashSet<Building>();

            for (int xx = 0; xx < building.Footprint.x; ++xx)
            {
                for (int zz = 0; zz < building.Footprint.y; ++zz)
                {
                    UnityEngine.Vector2Int point = new UnityEngine.Vector2Int(building.x + xx, building.z + zz);
                    if (_buildings.ContainsKey(point) && _buildings[point] != null && _buildings[point] != building)
                    {
                        buildingsToRunRemovePlacementLogic.Add(_buildings[point]);
                    }
                    _buildings[point] = building;
                }
            }

            foreach (Building b in buildingsToRunRemovePlacementLogic)
            {
                if (b == building)
                {
                    UnityEngine.Debug.LogError("We shouldn't be removing this");
                    continue;
                }
                b.RunWhenRemovedPlacementLogic();
            }
        }


        /// <summary>
        /// Deletes only entries that still point at this building, so tiles already claimed by
        /// another building keep theirs. The removal logic runs in every case.
        /// </summary>
        public void RemoveBuilding(Building building)
        {
            UnityEngine.Debug.Log($"remove building {building}".Red());

            for (int xx = 0; xx < building.Footprint.x; ++xx)
            {
                for (int zz = 0; zz < building.Footprint.y; ++zz)
                {
                    UnityEngine.Vector2Int point = new UnityEngine.Vector2Int(building.x + xx, building.z + zz);
                    if (_buildings.ContainsKey(point) && _buildings[point] == building)
                    {
                        _buildings.Remove(point);
                    }
                }
            }

            building.RunWhenRemovedPlacementLogic();
        }

        /// <summary>
        /// A loading port at the tile is also dropped from LoadingPorts before its footprint is
        /// cleared.
        /// </summary>
        public void RemoveBuildingAt(Tile tile)
        {
            Building buildingToRemove = GetBuildingAt(tile);
            if (buildingToRemove != null)
            {
                UnityEngine.Vector2Int point = new UnityEngine.Vector2Int(tile.x, tile.z);
                if (_buildings.ContainsKey(point) && _buildings[point] != null && _buildings[point].Type == Type.LoadingPort && LoadingPorts.Contains<Building>(_buildings[point]))
                {
                    LoadingPorts.Remove((LoadingPort)_buildings[point]);
                }
                RemoveBuilding(buildingToRemove);
            }
        }

        /// <summary>
        /// Hides the building from Buildings without touching the dictionary, so GetBuildingAt
        /// still finds it.
        /// </summary>
        public void AddBuildingToTempRemovedArray(Tile tile)
        {
            Building building = GetBuildingAt(tile);
            if (building != null)
            {
                _tempRemovedArray.Add(building);
            }
        }


        /// <summary>
        /// Returns null both when the coordinate has no entry and when the entry is null.
        /// </summary>
        public Building GetBuildingAt(Tile tile)
        {
            UnityEngine.Vector2Int key = new UnityEngine.Vector2Int(tile.x, tile.z);
            if (_buildings.ContainsKey(key))
            {
                return _buildings[key];
            }
            return null;
        }


        /// <summary>
        /// Save is called on each distinct building before it is turned into JSON. Temporarily
        /// removed buildings are left out because the loop reads Buildings.
        /// </summary>
        public void Serialize()
        {
            // NOTE: struct buildings (e.g. factories, wells) register themselves as a ref in the _buildings dictionary for every tile they cover. So we need to make sure we don't double
            // serialize them 
            HashSet<Building> alreadySerialized = new HashSet<Building>();
            foreach (var b in Buildings)
            {
                if (b == null)
                {
                    UnityEngine.Debug.LogError("Found null building while trying to save " + b);
                    continue;
                }
                if (!alreadySerialized.Contains(b))
                {
                    alreadySerialized.Add(b);
                    b.Save();
                }
            }
       
            // The set of saved buildings is the source for the JSON list, so each building is
            // written once.
            buildingsSerialised = alreadySerialized.Select(c => UnityEngine.JsonUtility.ToJson(c)).ToList();
        
            serializedRecyclingBeaconCoords = new List<UnityEngine.Vector2Int>(this.RecyclingBeaconCoords);
        }




        /// <summary>
        /// buildingsSerialised and serializedRecyclingBeaconCoords must be non-null, which holds
        /// after Serialize. Every footprint is registered before any Load call runs.
        /// </summary>
        public void Deserialize()
        {
            // NOTE: Recreate initial buildings list, because Building(Guid id) serializes in ctor
            List<Building> buildingsToRecreate = buildingsSerialised.Select(c => PolymorphicObject.FromJson<Building>(c)).ToList();
            _buildings = new Dictionary<UnityEngine.Vector2Int, Building>();
            foreach(Building building in buildingsToRecreate)
            {
                for (int xx = 0; xx < building.Footprint.x; ++xx)
                {
                    for (int zz = 0; zz < building.Footprint.y; ++zz)
                    {
                        _buildings[new UnityEngine.Vector2Int(building.x + xx, building.z + zz)] = building;
                    }
                }
            }
            LoadingPorts = new HashSet<LoadingPort>();
            // Dictionary values repeat across a building's tiles, so this set ensures Load and the
            // port check run once per building.
            HashSet<Building> alreadyDeserialized = new HashSet<Building>();
            foreach(var pair in _buildings)
            {
                if (alreadyDeserialized.Contains(pair.Value))
                {
                    continue;
                }
                alreadyDeserialized.Add(pair.Value);
                pair.Value.Load(this);

                if (pair.Value.Type == Type.LoadingPort)
                {
                    LoadingPorts.Add((LoadingPort)pair.Value);
                }
            }

            RecyclingBeaconCoords = new HashSet<UnityEngine.Vector2Int>(this.serializedRecyclingBeaconCoords);

            // Counts are not serialized, so they are rebuilt from the loaded tiles.
            SetCachedCounts();
        }

    }
}
