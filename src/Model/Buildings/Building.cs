using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Framework;
using Global;
using Lib;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using Model.State;
using UnityEngine;
using Utils;
using Action = System.Action;
using ClimateImpact = Data.ClimateImpact;
using Random = System.Random;

namespace Model.Buildings
{
    /// <summary>
    /// Base for every placeable building; only x, z, rotation, type and the [SerializeField] lists
    /// survive a save, everything marked NonSerialized is rebuilt by the constructor, Save/Load or
    /// lazy lookup.
    /// </summary>
    [System.Serializable]
    public class Building : PolymorphicObject
    {
        public int x;
        public int z;
        public int rotation;
        [SerializeField] private Type type;
        
        /// <summary>
        /// Filled by the constructor; a building restored by deserialization has these sets null
        /// until the AffectedTypes/AllowedTypes properties recreate them from the building data.
        /// </summary>
        [NonSerialized] private HashSet<Type> _affectedTypes;
        [NonSerialized] private HashSet<Type> _allowedTypes;

        [NonSerialized] public HashSet<Vector2Int> coordsInRange;
        [SerializeField] private List<Vector2Int> _serializedCoords;
        
        /// <summary>
        /// One provider per required resource; Save stores providers by coordinates because object
        /// references cannot be serialized here.
        /// </summary>
        [NonSerialized] public Dictionary<Resource, Building> buildingsProvidingResource;        
        [SerializeField] private List<ResourcesProvidedByBuildingsAtCoords> serializedBuildingsProvidingResource;

        /// <summary>
        /// Tiles this building will change, filled by LockCoords from its deltas; starts empty so
        /// CoordsToAnimateAndUnlock has nothing to animate until deltas are generated.
        /// </summary>
        [NonSerialized] public List<Vector2Int> CoordsToLock = new();

        /// <summary>
        /// Falls back to a fresh empty list if CoordsToLock was left null, so callers can enumerate
        /// without a null check.
        /// </summary>
        public List<Vector2Int> CoordsToAnimateAndUnlock => CoordsToLock ?? new List<Vector2Int>();

        // The type of building, a value in the Type enum
        public Type Type => type;

        [Serializable]
        public struct ResourcesProvidedByBuildingsAtCoords
        {
            public Vector2Int coords;
            public Resource resource;
        }

        private Data.BuildingData _buildingData;

        protected Building(int x, int z, Data.BuildingData buildingData)
        {
            this.x = x;
            this.z = z;
            coordsInRange = new HashSet<Vector2Int>();
            // Initialize the fresh data from the scriptable
            _buildingData = buildingData;
            type = buildingData.buildingType;
            _affectedTypes = new HashSet<Type>(buildingData.affectedTypes);
            _allowedTypes = new HashSet<Type>(buildingData.allowedTypes);
            
            buildingsProvidingResource = new Dictionary<Resource, Building>();
        }
                
        // Building's size in tiles
        public virtual Vector2Int Footprint => BuildingData.footprint;

        /// <summary>
        /// Goes through InitBuildingData on every access so a loaded building, whose data reference
        /// is not saved, looks its data up by type on first use.
        /// </summary>
        public Data.BuildingData BuildingData => InitBuildingData();

        /// <summary>
        /// Top-left tile of the footprint; x and z index the map grid directly.
        /// </summary>
        public Tile RootTile => MapController.Instance.MapState.GetTile(x, z);

        private Data.BuildingData InitBuildingData()
        {
            // Lazy set - the data is not serialized, so on game load we need to set it via the factory
            if (_buildingData == null)
            {
                _buildingData = type.GetBuildingDataForType();
            }
            
            return _buildingData;
        }

        // Building's cost in currency
        public int Cost => GetCost();

        /// <summary>
        /// The discounted price applies only once the Research Center flag is set in the current
        /// game state, and only for data marked as discounted.
        /// </summary>
        protected virtual int GetOriginalCost()
        {
            if (BuildingData.discountedByResearchCenter &&
                GameController.Instance.GameState != null &&
                GameController.Instance.GameState.hasResearchCenterBeenPlaced)
            {
                return BuildingData.discountedCost;
            }

            return BuildingData.cost;
        }

        /// <summary>
        /// Applies the difficulty multiplier as a percentage, then rounds to the nearest multiple
        /// of 5. Example: base cost 120 with multiplier 110 gives 120 × 1.1 / 5 = 26.4, rounded to
        /// 26, times 5 = 130.
        /// </summary>
        private int GetCost()
        {
            return 5*
                   Mathf.RoundToInt(
                       GetOriginalCost() 
                       * (CampaignStateManager.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier / 
                          100f) / 5f
                   );
        }
        
        // Building's range in tiles
        public virtual int Range => BuildingData.range;
        public virtual int ConnectedBuildingLimit => BuildingData.connectedBuildingLimit;
        
        // A soft toggle for whether a building's summary (i.e. animated currency panel) should appear when the building is placed or moved around
        public bool ShouldShowCurrencyProjection => BuildingData.shouldShowCurrencyProjection;
        public bool DontAllowUndo => BuildingData.dontAllowUndo;
        
        /// <summary>
        /// Determines if a tile is within a building's range
        /// </summary>
        /// <param name="tileType">the type of tile to be tested against the range</param>
        /// <returns>whether or not the tileType is within this building's range</returns>
        protected virtual bool AffectsType(Type tileType)
        {
            return this.AffectedTypes.Contains(tileType);
        }


        public HashSet<Type> AffectedTypes => _affectedTypes ??= new HashSet<Type>(BuildingData.affectedTypes);
        
        public HashSet<Type> AllowedTypes => _allowedTypes ??= new HashSet<Type>(BuildingData.allowedTypes);

        public IntRange AllowedHeights => BuildingData.allowedHeights;

        public int Height => MapController.Instance.MapState.GetTile(x, z).height;

        /// <summary>
        /// Determines if a building is allowed on a tile, considering values such as Radioactive, Polluted, and other buildings already being there
        /// </summary>
        /// <param name="tile">the tile in question</param>
        /// <returns>whether or not the buildling can be placed on the tile</returns>
        public virtual bool AllowedOnTile(Tile tile)
        {
            // An empty AllowedTypes set means every tile type is accepted; height limits are
            // inclusive, and any radioactivity or pipe on the tile rules it out.
            return tile != null 
                   && (AllowedTypes.Count <= 0 
                       || AllowedTypes.Contains(tile.type)) 
                   && tile.height >= AllowedHeights.Min 
                   && tile.height <= AllowedHeights.Max 
                   && tile.radioactivity <= 0
                   && tile.isPipe <= 0;
        }
        
        /// <summary>
        /// Every required resource must be on the tile and offered by at least one provider that
        /// can still accept a connection; with no required resources this always returns true.
        /// </summary>
        public virtual bool TileHasRequiredResources(Tile tile)
        {
            foreach (var requiredResource in RequiredResources)
            {
                // Returns false for a null tile only when something is required, since the loop
                // body never runs for an empty list.
                if (tile == null || !tile.HasResource(requiredResource))
                {
                    return false;
                }
                else
                {
                    var hasfulfilledcriteria = false;
                    foreach (var building in tile.GetBuildingsProvidingResource(requiredResource))
                    {
                        // Providers with a connectivity limit count only while they still have
                        // room; providers without a limit always count.
                        if (building is IHasHasConnectivityLimit connectivityLimit)
                        {
                            if (connectivityLimit.CanBeConnectedTo())
                            {
                                hasfulfilledcriteria = true;
                            }
                        }
                        else
                        {
                            hasfulfilledcriteria = true;
                        }
                    }

                    if (!hasfulfilledcriteria)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        public List<Resource> ProvidedResources => BuildingData.providedResources;
        public List<Resource> RequiredResources => BuildingData.requiredResources;

        /// <summary>
        /// Determines if a tile can have the building on it by checking the rootTile (top left corner of footprint) and all later tiles
        /// </summary>
        /// <param name="tile">a tile in the building's footprint</param>
        /// <returns>whether or not some criteria is met</returns>
        public virtual bool PlacementCheckAcrossAllTiles(Tile tile)
        {
            return true;
        }

        /// <summary>
        /// Determines if a tile can have the building on it by checking the rootTile (top left corner of footprint)
        /// </summary>
        /// <returns>whether or not some criteria is met</returns>
        public virtual bool PlacementCheckAtRootTile()
        {
            return true;
        }

        public virtual bool ProvidesResource(Resource resource)
        {
            return ProvidedResources.Contains(resource);
        }

        public virtual bool RequiresResource(Resource resource)
        {
            return RequiredResources.Contains(resource);
        }

        public virtual ClimateImpact ClimateImpact => BuildingData.climateImpact;

        /// <summary>
        /// Creates a list of deltas to be universally applied before the commands are actually in the game's command history
        /// </summary>
        /// <returns>list of deltas to be applied</returns>
        public virtual List<Delta> GenerateDeltasForBuilding()
        {
            return new List<Delta>();
        }

        /// <summary>
        /// Replaces any previously locked coordinates with one entry per delta; duplicate
        /// coordinates in the deltas give duplicate entries.
        /// </summary>
        protected void LockCoords(IEnumerable<Delta> deltas)
        {
            CoordsToLock = new List<Vector2Int>();
            foreach (var delta in deltas)
            {
                CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
            }
        }

        /// <summary>
        /// Logic that is should run for the command related to the Building that has a local effect (i.e. only around the location the building was placed, and not globally to the whole map such that it should  be a delta)
        /// </summary>
        /// <param name="c">The command that was just placed</param>
        public virtual void RunPreCommandPlacementLogic(Command c)
        {
            
        }
        
        /// <summary>
        /// Logic that is should run for the command related to the Building that has a local effect (i.e. only around the location the building was placed, and not globally to the whole map such that it should  be a delta)
        /// </summary>
        /// <param name="c">The command that was just placed</param>
        public virtual void RunPostCommandPlacementLogic(Command c)
        {
            // Records a single-instance building in the game state so another copy can be refused;
            // the Contains check keeps the list free of duplicates.
            if (BuildingData.onlyAllowSingleInstance && !GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type))
            {
                GameController.Instance.GameState.specialBuildingsPlaced.Add(Type);
            }
            
            // Rebuilt from scratch after placement so a building placed again does not keep
            // providers from its earlier position; the helper's result is stored even when it is
            // null.
            buildingsProvidingResource = new Dictionary<Resource, Building>();
            foreach (var resource in RequiredResources)
            {
                buildingsProvidingResource[resource] = ConnectivityHelper.CalculateResourceProviderForBuilding(this, resource);
            }
        }

        /// <summary>
        /// Logic that should run when the building is removed from the world, both in a commit perspective as well as in purely a model environment standpoint. Only relevant to delegates in the current implentation
        /// </summary>
        public virtual void RunWhenRemovedPlacementLogic()
        {
            // paranoid approach to ensuring there are no lingering tile references in tilesinrange
            // should technically be able to get centerTile from this building and remove manually
            foreach (var coord in coordsInRange)
            {
                // Works from the stored coordinates rather than the root tile, so every tile that
                // ever listed this building is cleared, even tiles outside the current footprint.
                var centerTile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                if (centerTile != null && centerTile.BuildingsInRange.Contains(this))
                {
                    centerTile.BuildingsInRange.Remove(this);
                }
            }

            // Releases the single-instance slot so the same building type can be placed again
            // after removal.
            if (BuildingData.onlyAllowSingleInstance && GameController.Instance.GameState.specialBuildingsPlaced.Contains(Type))
            {
                GameController.Instance.GameState.specialBuildingsPlaced.Remove(Type);
            }
        }
        
        /// <summary>
        /// Logic that should run when the building is instantiated by the BuildingFactory
        /// </summary>
        public virtual void RunOnUndoInstantiationLogic()
        {
            
        }

        // Returns true if the footprint contains at least one resource/effect specified
        public bool HasResource(Resource resource)
        {
            // Scans the whole footprint from the root tile; a footprint reaching past the map edge
            // would make GetTile return a tile that is dereferenced without a null check.
            for (var xDiff = 0; xDiff < Footprint.x; ++xDiff)
            {
                for (var zDiff = 0; zDiff < Footprint.y; ++zDiff)
                {
                    if (MapController.Instance.MapState.GetTile(x + xDiff,z + zDiff).HasResource(resource))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens runtime-only state into serializable lists; providers that resolved to null are
        /// skipped, so after loading they are simply absent from the dictionary.
        /// </summary>
        public virtual void Save()
        {
            _serializedCoords = new List<Vector2Int>(coordsInRange);

            serializedBuildingsProvidingResource = new List<ResourcesProvidedByBuildingsAtCoords>();
            foreach (var pair in buildingsProvidingResource)
            {
                if (pair.Value != null)
                {
                    serializedBuildingsProvidingResource.Add(new ResourcesProvidedByBuildingsAtCoords
                    {
                        coords = new Vector2Int(pair.Value.x, pair.Value.z),
                        resource = pair.Key
                    });
                }
            }
        }

        /// <summary>
        /// Must run after every building has been placed into mapState, because providers are
        /// resolved through GetBuildingAt using the saved coordinates.
        /// </summary>
        public virtual void Load(MapState mapState)
        {
            var loadedCoords = new List<Vector2Int>();
            foreach (var coords in _serializedCoords)
            {
                // Re-registers this building on each tile in range, restoring the tile-side link
                // that Save cannot store.
                mapState.GetTile(coords.x, coords.y).AddBuildingInRange(this);
                loadedCoords.Add(coords);
            }

            coordsInRange = new HashSet<Vector2Int>(loadedCoords);
            
			buildingsProvidingResource = new Dictionary<Resource, Building>();
			foreach (var resourcesProvidedByBuildingsAtCoords in serializedBuildingsProvidingResource)
            {
                // Uses Add, which throws if the saved list repeats a resource; Save writes one
                // entry per dictionary key, so that list never does.
                buildingsProvidingResource.Add(resourcesProvidedByBuildingsAtCoords.resource, mapState.GetBuildingAt(mapState.GetTile(resourcesProvidedByBuildingsAtCoords.coords.x, resourcesProvidedByBuildingsAtCoords.coords.y)));
            }
        }
        
        /// <summary>
        /// Helper to loop over all the tiles a building's footprint covers. Useful when effectively copying a building over a new area and querrying on all tiles in the building's range
        /// </summary>
        /// <param name="toExecute">the function to execute over the tiles. Does not return it for now, since support to track what happened is not yet built as of this comment.</param>
        public void LoopOverTilesBuildingCovers(Action<Tile> toExecute)
        {
            for (int xDiff = 0; xDiff < Footprint.x; ++xDiff)
            {
                for (int zDiff = 0; zDiff < Footprint.y; ++zDiff)
                {
                    Tile curTile = MapController.Instance.MapState.GetTile(x + xDiff, z + zDiff);
                    toExecute(curTile);
        
                }
            }
        }
        
        protected List<Delta> ChangeToBuildingType()
        {
            return ChangeToBuildingType(Type);
        }
        
        /// <summary>
        /// Produces one delta per footprint tile that exists, turning each into newType; tiles off
        /// the map are skipped.
        /// </summary>
        protected List<Delta> ChangeToBuildingType(Type newType)
        {
            HashSet<Delta> deltasSet = new HashSet<Delta>();
            for (var xDiff = 0; xDiff < Footprint.x; ++xDiff)
            {
                for (var zDiff = 0; zDiff < Footprint.y; ++zDiff)
                {
                    var curTile = MapController.Instance.MapState.GetTile(x + xDiff, z + zDiff);
                    if (curTile != null)
                    {
                        deltasSet.Add(new Delta(curTile, newType));
                    }
                }
            }

            return deltasSet.ToList();
        }
        
        /// <summary>
        ///  Helper function to calculate a filled circle of deltas around the tiles of the building's footprint
        /// </summary>
        /// <param name="radius"> The distance away from the footprint tiles, which is the radius</param>
        /// <param name="resultType">the final type that the tiles will be after deltas are applied, i.e. what the deltas will bring the tiles to as their final type</param>
        /// <param name="resourcesToAdd">the final resources that the tiles will have after deltas are applied, i.e. what resources the deltas will add</param>
        /// <param name="resourcesToRemove">the final resources that the tiles will have after deltas, applied i.e. what resources the deltas will remove</param>
        /// <param name="negativeEffect">determines whether the tile will be marked with a negative tint in the command panel</param>
        /// <param name="overridesRadioactivity">sets the radioactivity of the tiles to 0</param>
        /// Returns a list of deltas to apply to a given set of tiles from that call
        protected List<Delta> CalcCircleTileDeltas(int radius, Type resultType, List<Resource> resourcesToAdd = null, List<Resource> resourcesToRemove = null, bool negativeEffect = false, bool overridesRadioactivity = false)
        {
            List<Delta> deltas = new List<Delta>();
            
            var tilesInRange = GetTilesInCircle(radius);
            
            foreach (var tile in tilesInRange)
            {
                if (tile != null && AffectsType(tile.type))
                {
                    deltas.Add(new Delta(tile, resultType, resourcesToAdd, resourcesToRemove, negativeEffect:negativeEffect,
                        radioactivityDelta: overridesRadioactivity ? 0 : -1));
                }
            }
            
            return SortDeltasByDistanceToBuilding(deltas);
        }
        
        /// <summary>
        /// Combines the filled circles around every footprint tile, so range is measured from the
        /// footprint's edge; the set removes tiles shared by overlapping circles.
        /// </summary>
        public List<Tile> GetTilesInCircle(int radius)
        {
            HashSet<Tile> tilesInRange = new HashSet<Tile>();

            for (var xDiff = 0; xDiff < Footprint.x; ++xDiff)
            {
                for (var zDiff = 0; zDiff < Footprint.y; ++zDiff)
                {
                    var curTile = MapController.Instance.MapState.GetTile(x + xDiff, z + zDiff);
                    foreach (var coord in CartesianUtils.GetFilledCircle(radius, new Vector2Int(curTile.x, curTile.z)))
                    {
                        var tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                        if (tile != null)
                        {
                            tilesInRange.Add(tile);
                        }
                    }
                }
            }

            return tilesInRange.ToList();
        }
        
        // degrees here
        public List<Tile> GetTilesInCircleSector(int radius, float startAngle, float endAngle)
        {
            HashSet<Tile> tilesInRange = new HashSet<Tile>();

            for (var xDiff = 0; xDiff < Footprint.x; ++xDiff)
            {
                for (var zDiff = 0; zDiff < Footprint.y; ++zDiff)
                {
                    var curTile = MapController.Instance.MapState.GetTile(x + xDiff, z + zDiff);
                    foreach (var coord in CartesianUtils.GetFilledCircleSector(radius, new Vector2Int(curTile.x, curTile.z), startAngle, endAngle))
                    {
                        var tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
                        if (tile != null)
                        {
                            tilesInRange.Add(tile);
                        }
                    }
                }
            }
            
            return tilesInRange.ToList();
        }

        /// <summary>
        /// Distance is measured from the root tile (x, z), not from the footprint's centre, so for
        /// larger footprints the tiles near the far corner sort later.
        /// </summary>
        protected List<Delta> SortDeltasByDistanceToBuilding(List<Delta> deltas)
        {
            return deltas.OrderBy(d =>
            {
                return Vector3.Distance(new Vector3(x, 0, z), new Vector3(d.x, 0, d.z));
            }).ToList();
        }
    }
}
