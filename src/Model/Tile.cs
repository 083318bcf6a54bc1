/*
 * Represents one map cell: its terrain type, grid position, heights, hazards and flags, plus
 * non-serialized caches of the buildings and animal groups whose range covers it. Callers fill
 * those caches through the Add and Remove methods. Resource and building-type queries scan the
 * building cache after dropping a null entry from it. Neighbour lookups read either an array
 * passed in or the map held by MapController. The copy constructor duplicates the caches into
 * fresh sets, and PostCopy then rebuilds the animal cache from a game state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Model.State;
using UnityEngine.Serialization;

namespace Model
{

    [Serializable]
    public class Tile
    {
        public const int EmptyConcreteHeight = -99; //Used by map editor to say no concrete present
        public const int IgnoreConcreteHeight = -98; //Used by concrete refresher to ignore existing heights

        public Type type;
        //deprecated earth building can erase the type leading to unreversible reverts, save here just in case 
        public Type oldType;

        public int x;
        public int z;
        public int height;
        public bool isIdeal;//Currently only used for submarine and waterpits

        /// <summary>
        /// The main constructor starts radioactivity at -1. Both -1 and 0 read as not radioactive;
        /// only positive values count.
        /// </summary>
        public bool IsRadioactive => radioactivity > 0;
        /// <summary>
        /// SetIdeal raises this only when isIdeal actually changes, and it stays raised until
        /// ClearIdealDirty runs.
        /// </summary>
        public bool IsIdealDirty => _isIdealDirty;
        public void ClearIdealDirty()
        {
            _isIdealDirty = false;
        }
        public int concreteHeight;
        private bool _isIdealDirty;
        public int isPipe;

        public int radioactivity;
        public bool isOnFire;

        /// <summary>
        /// Either fire or a positive radioactivity makes the tile unsafe.
        /// </summary>
        public bool IsUnsafeForAnimals => isOnFire || IsRadioactive;

        //changes the height a bit for animals based on sea level height
        public int HeightForAnimals
        {
            get
            {
                // The override applies only in the TropicalCaldera mission. There, freshwater lake
                // and OceanRock tiles report height 2 whatever their stored height, while every
                // other case returns height unchanged.
                if (GameController.Instance.Mission == Mission.TropicalCaldera)
                {
                    if ((this.type.IsFreshwaterLake()) || this.type == Type.OceanRock)
                    // fish in lakes seem to behave oddly if they walk up on ocean rock
                    {
                        // added this because fish were repeatedly switching walking between ocean rock & lava rock at the sea level in tropical caldera
                        return 2;
                    }                    
                }

                return height;
            }
        }


        //cache of all buildings in range
        [NonSerialized] private HashSet<Buildings.Building> _buildingsInRange;
        /// <summary>
        /// Every read first removes a null entry. The live set is returned, so a caller that
        /// changes it changes this tile's cache.
        /// </summary>
        public HashSet<Buildings.Building> BuildingsInRange => BuildingsInRangePvt();

        //cache animal groups in range, saves us loops over all animals once per turn
        [NonSerialized] private HashSet<AnimalGroup> _animalGroupsInRange;

        /// <summary>
        /// This field is excluded from serialization and is not carried over by the copy
        /// constructor.
        /// </summary>
        [NonSerialized] public Commands.Command lastModifiedBy;

        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name load into this field.
        /// </summary>
        [FormerlySerializedAs("waterDistanceHelper")] public Helpers.TileDistanceHelper distanceHelper;

        /// <summary>
        /// The default concreteHeight of EmptyConcreteHeight means no concrete is present.
        /// </summary>
        public Tile(Type type, int x, int z, int height = 0, int concreteHeight = EmptyConcreteHeight)
        {
            this.type = type;
            oldType = Type.None;
            this.x = x;
            this.z = z;
            this.height = height;
            this.concreteHeight = concreteHeight;
            isPipe = 0;
            
            isIdeal = false;
            _isIdealDirty = false;

            _buildingsInRange = new HashSet<Buildings.Building>();
            _animalGroupsInRange = new HashSet<AnimalGroup>();
            distanceHelper = new Helpers.TileDistanceHelper(this);
            radioactivity = -1;
            isOnFire = false;
        }

        /// <summary>
        /// make sure we init the animals and buildings, used for tile editor save tool
        /// </summary>
        public Tile()
        {
            // Type, heights and hazard values stay at their field defaults (radioactivity 0,
            // concreteHeight 0). Only the two caches and the distance helper are created.
            _buildingsInRange = new HashSet<Buildings.Building>();
            _animalGroupsInRange = new HashSet<AnimalGroup>();
            distanceHelper = new Helpers.TileDistanceHelper(this);
        }

        /// <summary>
        /// Copy constructor, used in AddCommand() to save off state.  Note: if you modifed Tile's contructor, you
        /// need to consider updating this method
        /// </summary>
        /// <param name="other"></param>
        public Tile (Tile other)
        {
            // lastModifiedBy and the ideal dirty bit are not copied, so they start at their
            // defaults.
            type = other.type;
            oldType = other.oldType;
            x = other.x;
            z = other.z;
            height = other.height;
            isIdeal = other.isIdeal;
            concreteHeight = other.concreteHeight;

            // Fresh sets are built here, so adding to or removing from one tile's cache leaves the
            // other tile's cache unchanged.
            _buildingsInRange = new HashSet<Buildings.Building>(other._buildingsInRange);
            _animalGroupsInRange = new HashSet<AnimalGroup>(other._animalGroupsInRange);

            distanceHelper = other.distanceHelper;
            isPipe = other.isPipe;
            radioactivity = other.radioactivity;
            isOnFire = other.isOnFire;
        }
        
        /// <summary>
        /// Replaces the copied animal-group cache with every group in gameState whose territory
        /// contains this tile. Call it after copying, so the cache refers to that state's groups
        /// rather than to those copied from the source tile.
        /// </summary>
        public void PostCopy(GameState gameState)
        {
            this._animalGroupsInRange.Clear();
            foreach (var group in gameState.animalState.GetGroups())
            {
                if (group.TerritoryContains(this))
                {
                    _animalGroupsInRange.Add(group);
                }
            }            
        }

        private HashSet<Buildings.Building> BuildingsInRangePvt()
        {
            // A HashSet holds at most one null, so a single Remove clears it.
            RemoveNullBuildings();

            return _buildingsInRange;
        }


        private void RemoveNullBuildings()
        {
            if (_buildingsInRange.Contains(null))
            {
                _buildingsInRange.Remove(null);
            }
        }

        /// <summary>
        /// Returns on the first building that provides the resource, and false when no building in
        /// range does.
        /// </summary>
        public bool HasResource(Resource resource)
        {
            foreach (Buildings.Building building in BuildingsInRange)
            {
                if (building.ProvidesResource(resource))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every provider in range; the array is empty when there are none.
        /// </summary>
        public Buildings.Building[] GetBuildingsProvidingResource(Resource resource)
        {
            List<Buildings.Building> providers = new List<Buildings.Building>();

            foreach (Buildings.Building building in BuildingsInRange)
            {
                if (building.ProvidesResource(resource))
                {
                    providers.Add(building);
                }
            }

            return providers.ToArray();
        }

        public int GetBuildingCountProvidingResource(Resource resource)
        {
            int count = 0;
            foreach (Buildings.Building building in BuildingsInRange)
            {
                if (building.ProvidesResource(resource))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The outer loop runs over buildings, so the result is the first building in set order
        /// that matches any listed type, not a match for the first type listed. HashSet order is
        /// unspecified. Returns null when nothing matches or types is empty.
        /// </summary>
        public Buildings.Building GetBuildingOfTypeInRange(params Type[] types)
        {
            foreach (Buildings.Building building in BuildingsInRange)
            {
                foreach (Type searchType in types)
                {
                    if (building.Type == searchType)
                    {
                        return building;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A building is added once per matching entry in types, so a type listed twice adds the
        /// same building twice.
        /// </summary>
        public Buildings.Building[] GetBuildingsOfTypeInRange(params Type[] types)
        {
            List<Buildings.Building> result = new List<Buildings.Building>();

            foreach (Buildings.Building building in BuildingsInRange)
            {
                foreach (Type searchType in types)
                {
                    if (building.Type == searchType)
                    {
                        result.Add(building);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// The set is recreated when null before adding. A building already present is not added
        /// again.
        /// </summary>
        public void AddBuildingInRange(Buildings.Building b)
        {
            if (_buildingsInRange == null)
            {
                _buildingsInRange = new HashSet<Buildings.Building>();
            }

            _buildingsInRange.Add(b);
        }

        /// <summary>
        /// This is a lazy iterator over the live set. Adding or removing groups on this tile while
        /// enumerating throws InvalidOperationException.
        /// </summary>
        public IEnumerable<AnimalGroup> GetAnimalGroupsInRange()
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                yield return ag;
            }
        }

        /// <summary>
        /// The achievement check runs on every call, even when ag was already in the set.
        /// </summary>
        public void AddAnimalGroupInRange(AnimalGroup ag)
        {
            if (_animalGroupsInRange == null)
            {
                _animalGroupsInRange = new HashSet<AnimalGroup>();
            }

            _animalGroupsInRange.Add(ag);

            // Do we need to grant an achievement?
            External.AchievementsHandler.Instance.EvaluateAnimalGroupExpansionTileCondition(ag, this);
        }

        /// <summary>
        /// True when at least one group of any type or happiness covers the tile.
        /// </summary>
        public bool HasAnyAnimalGroupsInRange()
        {
            return _animalGroupsInRange.Count > 0;
        }

        /// <summary>
        /// Returns true as soon as one covering group's current happiness state is adequate or
        /// better.
        /// </summary>
        public bool HasAnyHappyAnimalGroupsInRange()
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                if (ag.GetCurrentHappinessState().IsAdequateOrBetter())
                {
                    return true;
                }
            }

            return false;
        }

        public void RemoveAnimalGroupInRange(AnimalGroup ag)
        {
            if (_animalGroupsInRange == null)
            {
                _animalGroupsInRange = new HashSet<AnimalGroup>();
            }

            _animalGroupsInRange.Remove(ag);
        }

        /// <summary>
        /// Lazily yields the groups whose type appears in types; an empty types array yields
        /// nothing.
        /// </summary>
        public IEnumerable<AnimalGroup> GetAnimalGroupsOfTypeInRange(params AnimalType[] types)
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                if (types.Contains(ag.type))
                {
                    yield return ag;
                }
            }
        }

        public bool HasAnimalGroupsOfTypeInRange(params AnimalType[] types)
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                if (types.Contains(ag.type))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lets a group ask whether another group of the same type covers this tile, skipping
        /// itself by reference.
        /// </summary>
        public bool HasAnimalGroupsOfTypeInRange(AnimalType type, AnimalGroup except)
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                if (ag != except && type == ag.type)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every covering group gets MarkTerritoryDirty(true).
        /// </summary>
        public void MarkAnimalGroupsTerritoryDirty()
        {
            foreach (AnimalGroup ag in _animalGroupsInRange)
            {
                ag.MarkTerritoryDirty(true);
            }
        }

        /// <summary>
        /// Scans the 3x3 block around (x,z) and skips the centre. x is bounded by dimension 0 and z
        /// by dimension 1. The result holds up to 8 tiles, fewer at edges or where the array holds
        /// null; tile (0,0), for example, yields at most 3.
        /// </summary>
        public Tile[] Get8Neighbours(Tile[,] map)
        {
            List<Tile> neighbours = new List<Tile>();

            for (int deltaCol = -1; deltaCol <= 1; ++deltaCol)
            {
                for (int deltaRow = -1; deltaRow <= 1; ++deltaRow)
                {
                    if (deltaCol == 0 && deltaRow == 0)
                    {
                        continue;
                    }

                    if (x + deltaCol < 0 || x + deltaCol >= map.GetLength(0) || z + deltaRow < 0 || z + deltaRow >= map.GetLength(1))
                    {
                        continue;
                    }

                    Tile neighbour = map[x + deltaCol, z + deltaRow];
                    if (neighbour != null)
                    {
                        neighbours.Add(neighbour);
                    }
                }
            }

            return neighbours.ToArray();
        }

        /// <summary>
        /// Runs the same scan against MapController's map state, whose single size value bounds
        /// both axes.
        /// </summary>
        public Tile[] Get8Neighbours()
        {
            List<Tile> neighbours = new List<Tile>();

            for (int deltaCol = -1; deltaCol <= 1; ++deltaCol)
            {
                for (int deltaRow = -1; deltaRow <= 1; ++deltaRow)
                {
                    if (deltaCol == 0 && deltaRow == 0)
                    {
                        continue;
                    }

                    if (x + deltaCol < 0 || x + deltaCol >= MapController.Instance.MapState.size|| z + deltaRow < 0 || z + deltaRow >= MapController.Instance.MapState.size)
                    {
                        continue;
                    }

                    Tile neighbour = MapController.Instance.MapState.GetTile(x + deltaCol, z + deltaRow);
                    if (neighbour != null)
                    {
                        neighbours.Add(neighbour);
                    }
                }
            }

            return neighbours.ToArray();
        }

        /// <summary>
        /// Keeps only the offsets whose components sum to ±1: (-1,0), (0,-1), (0,1) and (1,0). The
        /// centre and the diagonals sum to 0 or ±2 and are skipped, so at most 4 tiles are
        /// returned.
        /// </summary>
        public Tile[] Get4Neighbours(Tile[,] map)
        {
            List<Tile> neighbours = new List<Tile>();

            for (int deltaCol = -1; deltaCol <= 1; ++deltaCol)
            {
                for (int deltaRow = -1; deltaRow <= 1; ++deltaRow)
                {
                    if (deltaCol + deltaRow != 1 && deltaCol + deltaRow != -1)
                    {
                        continue;
                    }

                    if (x + deltaCol < 0 || x + deltaCol >= map.GetLength(0) || z + deltaRow < 0 || z + deltaRow >= map.GetLength(1))
                    {
                        continue;
                    }

                    Tile neighbour = map[x + deltaCol, z + deltaRow];
                    if (neighbour != null)
                    {
                        neighbours.Add(neighbour);
                    }
                }
            }

            return neighbours.ToArray();
        }
        
        /// <summary>
        /// Works like the array overload but reads the map from MapController. The state is held in
        /// a local so the singleton is looked up only once.
        /// </summary>
        public Tile[] Get4Neighbours()
        {
            var state = MapController.Instance.MapState;
            List<Tile> neighbours = new List<Tile>();

            for (int deltaCol = -1; deltaCol <= 1; ++deltaCol)
            {
                for (int deltaRow = -1; deltaRow <= 1; ++deltaRow)
                {
                    if (deltaCol + deltaRow != 1 && deltaCol + deltaRow != -1)
                    {
                        continue;
                    }

                    if (x + deltaCol < 0 || x + deltaCol >= state.size || z + deltaRow < 0 || z + deltaRow >= state.size)
                    {
                        continue;
                    }

                    Tile neighbour = state.GetTile(x + deltaCol, z + deltaRow);
                    if (neighbour != null)
                    {
                        neighbours.Add(neighbour);
                    }
                }
            }

            return neighbours.ToArray();
        }

        /// <summary>
        /// Checks left, right, up and down in that order and returns on the first neighbour whose
        /// height differs. Null neighbours are ignored.
        /// </summary>
        public bool HasNeighbourOfDifferentHeight()
        {
            Tile leftNeighbour = GetNeighbourInDir(-1, 0);
            if (leftNeighbour != null && leftNeighbour.height != height)
            {
                return true;
            }

            Tile rightNeighbour = GetNeighbourInDir(1, 0);
            if (rightNeighbour != null && rightNeighbour.height != height)
            {
                return true;
            }

            Tile upNeighbour = GetNeighbourInDir(0, 1);
            if (upNeighbour != null && upNeighbour.height != height)
            {
                return true;
            }

            Tile downNeighbour = GetNeighbourInDir(0, -1);
            if (downNeighbour != null && downNeighbour.height != height)
            {
                return true;
            }

            return false;
        }

        public Tile GetNeighbourInDir(int deltaX, int deltaZ)
        {
            return MapController.Instance.MapState.GetTile(x + deltaX, z + deltaZ);
        }

        /// <summary>
        /// Bounds come from the configured map size, not from MapState.size. With a size of 64, an
        /// x or z of 0 or 63 marks an edge.
        /// </summary>
        public bool IsMapEdgeTile()
        {
            return x == 0 || x == Config.GameConstants.MapSize - 1 || z == 0 || z == Config.GameConstants.MapSize - 1;
        }

        public bool HasConcreteHeight()
        {
            // EmptyConcreteHeight (-99) counts as absent. IgnoreConcreteHeight (-98) and any real
            // height count as present.
            return concreteHeight > EmptyConcreteHeight;
        }

        public override string ToString()
        {
            return base.ToString() + " " + this.type + " " + this.x + "," + this.z;
        }

        /// <summary>
        /// With operator true and false defined, a Tile can be tested directly, as in if (tile),
        /// which is true only when it is non-null.
        /// </summary>
        public static bool operator true (Tile t)
        {
            return t != null;
        }

        public static bool operator false (Tile t)
        {
            return t == null;
        }


        /// <summary>
        /// Setting the same value again does nothing, so the dirty bit is raised only on a real
        /// change.
        /// </summary>
        public void SetIdeal(bool ideal)
        {
            if (isIdeal == ideal)
            {
                return;
            }

            isIdeal = ideal;
            _isIdealDirty = true;
        }
    }
}
