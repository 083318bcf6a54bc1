/*
 * Holds the whole state of one mission: map, progression, climate, loadout, animal and unlock
 * sub-states, plus currency and a few flags. ExecuteCommand applies a Command for real, running
 * currency, tile deltas, building registration, climate, tile locks, interface and progress
 * updates in a fixed order. ProjectCommand is a lighter pass that marks deltas as a projection and
 * makes no controller calls. Serialize and Deserialize hand off to the sub-states and also record
 * the interaction mode and restore the recycler station references.
 */
using System;
using System.Collections.Generic;
using BitCode;
using Config;
using Controller;
using Framework;
using Global;
using Lib.InteractionModes;
using Model.Buildings;
using Model.Buildings.Tier3;
using Model.Commands;
using Utils;
using UnityEngine;
using View.Handlers.Selection;

namespace Model.State
{
    [Serializable]
    public class GameState
    {
        public MapState mapState;
        public ProgressionState progressionState;
        public ClimateState climateState;
        public LoadoutState loadoutState;
        public AnimalSerializationState animalSerializationState;
        public AnimalGuessesState animalGuessesState;
        public BuildingUnlocksAuxState buildingUnlocksAuxState;
        public int currency;
        public Mission missionKey;
        public AnimalState animalState;
        public List<Type> specialBuildingsPlaced;
        /// <summary>
        /// These references are not serialized; Deserialize finds them again by scanning
        /// mapState.Buildings, and GetCopyOfState gives the copy the same instances.
        /// </summary>
        [NonSerialized] public WaterRecyclerStation WaterRecyclerStation;
        [NonSerialized] public AirRecyclerStation AirRecyclerStation;
        public bool hasResearchCenterBeenPlaced;
        public Type currentRocketStage;
        public int earlyRecyclingModeCount;
        public string storedInteractionMode;
        public bool hasExecutedAtLeastOneCommand;

        // derived
        public Data.MissionData MissionData => ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(missionKey);
        /// <summary>
        /// Type name that Serialize stores instead of the live mode while SelectionHandler reports
        /// touch mode.
        /// </summary>
        private string DefaultMode = typeof(DefaultInteractionMode).ToString();

        /// <summary>
        /// Besides filling its own fields, the constructor writes the mission's map size into the
        /// static GameConstants.MapSize, so every construction, including the one inside
        /// GetCopyOfState, changes that shared value; it also needs CampaignStateManager.Instance
        /// and its player profile.
        /// </summary>
        public GameState(Mission missionKey, LoadoutState loadout)
        {
            this.missionKey = missionKey;

            var data = ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(missionKey);

            GameConstants.MapSize = data.mapSize;

            SetStartingCurrency();

            progressionState = new ProgressionState(data);
            progressionState.InitTier2Types(data.tier2Types);

            climateState = new ClimateState(data);

            // A passed-in loadout is kept by reference; only a null one makes a fresh loadout from
            // the mission's four building lists.
            loadoutState = loadout != null ? loadout 
                                           : new LoadoutState(data.tier1Buildings, 
                                                              data.tier2Buildings, 
                                                              data.tier3Buildings,
                                                              data.climateBuildings);

            animalSerializationState = new AnimalSerializationState();
            specialBuildingsPlaced = new List<Type>();
            WaterRecyclerStation = null;
            AirRecyclerStation = null;
            currentRocketStage = Type.None;

            animalGuessesState = new AnimalGuessesState(data, CampaignStateManager.Instance.PlayerProfileState.metaProgressState);

            earlyRecyclingModeCount = 0;
            storedInteractionMode = "";

            hasExecutedAtLeastOneCommand = false;

            buildingUnlocksAuxState = new BuildingUnlocksAuxState();

            animalState = new AnimalState();
        }

        public void SetStartingCurrency()
        {
            currency = CampaignStateManager.Instance.PlayerProfileState.difficultyState.startingCurrency;
        }

        /// <summary>
        /// The map is copied first because the animal state copy takes the new map. The initializer
        /// then overwrites the sub-states and currency the constructor just built, and PostCopy
        /// runs only once every field of the copy is set.
        /// </summary>
        public GameState GetCopyOfState()
        {
            var mapState_ = mapState.GetCopyOfState();
            var state = new GameState(missionKey, loadoutState) 
            { 
                currency = currency,
                mapState = mapState_,
                progressionState = progressionState.GetCopyOfState(),
                climateState = climateState.GetCopyOfState(),
                loadoutState = loadoutState.GetCopyOfState(),
                animalSerializationState = animalSerializationState.GetCopyOfState(),
                animalGuessesState = animalGuessesState.GetCopyOfState(),
                buildingUnlocksAuxState = buildingUnlocksAuxState.GetCopyOfState(),
                specialBuildingsPlaced = new (specialBuildingsPlaced),
                WaterRecyclerStation = WaterRecyclerStation,
                AirRecyclerStation = AirRecyclerStation,
                currentRocketStage = currentRocketStage,
                earlyRecyclingModeCount = earlyRecyclingModeCount,
                storedInteractionMode = storedInteractionMode,
                hasExecutedAtLeastOneCommand = hasExecutedAtLeastOneCommand,
                hasResearchCenterBeenPlaced = hasResearchCenterBeenPlaced,
                animalState = animalState.GetCopyOfState(mapState_)
            };
            state.mapState.PostCopy(state);
            return state;
        }
        
        public void SyncProgress() 
        {
            progressionState.UpdateCurrentProgress(this);
        }

        /// <summary>
        /// Currency changes first, then the building's pre-placement hook runs before unlock
        /// tracking and the tile deltas, so it sees the map as it was; the building joins the map's
        /// building list only after its tiles change, and only when addToBuildingsArray is set.
        /// </summary>
        public void ExecuteCommand(Command c)
        {
            currency += c.currencyDelta;

            if (c.building != null) { c.building.RunPreCommandPlacementLogic(c); }

            buildingUnlocksAuxState.PreUpdateWithCommand(c);
            foreach(Delta delta in c.deltas)
            {
                ProcessDelta(delta, c);
            }

            if (c.building != null && c.building.BuildingData.addToBuildingsArray) { mapState.AddBuilding(c.building); }

            if (c.HasClimateImpact) { climateState.ChangeClimate(c.ClimateImpact); }

            // Tiles are locked before the post-placement hook, and MapSyncController is reset only
            // after that hook has run.
            foreach(Vector2Int coord in c.TilesToLock) { MonoSingleton<MapSyncController>.Instance.LockTile(coord); }
            
            if (c.building != null) { c.building.RunPostCommandPlacementLogic(c); }

            MonoSingleton<MapSyncController>.Instance.Reset();

            MonoSingleton<InterfaceController>.Instance.UpdateInterfaceWithCommand(c);
            buildingUnlocksAuxState.UpdateTrackedWithCommand(c);

            // The cache is refreshed before progress is recomputed, so progress is measured with
            // every change of this command in place.
            mapState.RefreshCache();
            progressionState.UpdateCurrentProgress(this);

            hasExecutedAtLeastOneCommand = true;
        }
        
        /// <summary>
        /// Unlike ExecuteCommand, this skips the building hooks, the building list, tile locks,
        /// controller calls, the unlock pre-update and the cache refresh, and it changes climate
        /// whenever the command has a building rather than when HasClimateImpact is true. It
        /// mutates this object, so running it on a GetCopyOfState result leaves the original
        /// untouched.
        /// </summary>
        public void ProjectCommand(Command c) 
        {
            currency += c.currencyDelta;

            foreach(Delta delta in c.deltas)
            {
                ProcessDelta(delta, c, isProjection: true);
            }

            if (c.building != null) { climateState.ChangeClimate(c.ClimateImpact); }
            progressionState.UpdateCurrentProgress(this, isProjection: true);

            buildingUnlocksAuxState.UpdateTrackedWithCommand(c);
        }

        /// <summary>
        /// Deltas with shouldUpdateTile false are ignored entirely; otherwise the command's
        /// building joins the tile's BuildingsInRange, while its own coordsInRange grows only on a
        /// real run, so previews leave the building's coordinates alone.
        /// </summary>
        void ProcessDelta(Delta delta, Command c, bool isProjection = false)
        {
            if (!delta.shouldUpdateTile) { return; }

            var tile = mapState.GetTile(delta.x, delta.z);
            tile.BuildingsInRange.Add(c.building);
            
            // in cases where the tile isn't actually a building but contains buildings,
            // we add to the individual building's tracking for coordinates in range
            if (c.building != null && !isProjection) 
                { c.building.coordsInRange.Add(new(tile.x, tile.z)); }

            if (delta.affectingBuildingsToAdd != null)
            {
                foreach(var blds in delta.affectingBuildingsToAdd)
                {
                    tile.BuildingsInRange.Add(blds);
                }
            }
            
            if (delta.affectingBuildingsToRemove != null)
            {
                foreach(var blds in delta.affectingBuildingsToRemove)
                {
                    if (tile.BuildingsInRange.Contains(blds))
                    {
                        tile.BuildingsInRange.Remove(blds);
                    }
                }
            }

            // When a building tile turns into a non-building, a real run removes the building from
            // the tile, while a projection only records it in the map's temporary removed array
            // and leaves the tile as it was.
            if (delta.newType != delta.oldType)
            {
                mapState.ChangeTileTo(delta.x, delta.z, delta.oldType, delta.newType, c);
                
                // when projecting, we need a way to keep track of remvoed buildings without actually removing them from the tile
                if (!isProjection)
                {
                    if (delta.oldType.IsBuilding() && !delta.newType.IsBuilding()) { mapState.RemoveBuildingAt(tile); }
                }
                else
                {
                    if (delta.oldType.IsBuilding() && !delta.newType.IsBuilding()) { mapState.AddBuildingToTempRemovedArray(tile); }
                }
            }
            
            if (delta.newHeight != delta.oldHeight)
            {
                mapState.ChangeHeightTo(delta.x, delta.z, delta.oldHeight, delta.newHeight, c);
            }
            
            // Only -98 means no concrete change; any other value, including 0 or a negative
            // height, is passed to the map.
            if (delta.newConcreteHeight != -98)
            {
                mapState.ChangeConcreteHeightTo(delta.x, delta.z, delta.newConcreteHeight, c);
            }

            // Each of these applies when it is 0 or more, so a delta of 0 still reaches the map
            // while -1 skips it.
            if (delta.radioactivityDelta > -1) { mapState.UpdateRadioactivity(delta.x, delta.z, delta.radioactivityDelta, c); }
            if (delta.pipeDelta > -1) { mapState.UpdatePipe(delta.x, delta.z, delta.pipeDelta, c); }
            if (delta.fireDelta > -1) { mapState.UpdateIsOnFire(delta.x, delta.z, delta.fireDelta, c); }
        }

        /// <summary>
        /// The null checks let this run before those sub-states exist.
        /// </summary>
        public void Update(float dT)
        {
            progressionState?.UpdateTier();
            climateState?.RefreshClimateParameters(this);
        }
        
        /// <summary>
        /// After the sub-states serialize, the current interaction mode is stored if it exists and
        /// is not the pause menu, otherwise the previous mode if there is one; touch mode stores
        /// DefaultMode instead in both cases. Without a GameController, or with neither mode set,
        /// storedInteractionMode keeps its earlier value.
        /// </summary>
        public void Serialize()
        {
            Debug.Log("(Saving):".Bold()+"Serializing GameState...");

            mapState.Serialize();
            climateState.Serialize();
            progressionState.Serialize();
            animalSerializationState.Serialize();
            animalState.Serialize();

            if (MonoSingleton<GameController>.Instance)
            {
                if (MonoSingleton<GameController>.Instance.CurrentInteractionMode != null &&
                    MonoSingleton<GameController>.Instance.CurrentInteractionMode is not PauseMenuInteractionMode)
                {
                    if (MonoSingleton<SelectionHandler>.Instance != null &&
                        MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                    {
                        // set to default interaction mode if on mobile
                        storedInteractionMode = DefaultMode;
                    }
                    else
                    {
                        storedInteractionMode = MonoSingleton<GameController>.Instance.CurrentInteractionMode.GetType()
                           .ToString();
                    }
                }
                else if (MonoSingleton<GameController>.Instance.PreviousInteractionMode != null)
                {
                    if (MonoSingleton<SelectionHandler>.Instance != null &&
                        MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                    {
                        // set to default interaction mode if on mobile
                        storedInteractionMode = DefaultMode;
                    }
                    else
                    {
                        storedInteractionMode = MonoSingleton<GameController>.Instance.PreviousInteractionMode.GetType()
                           .ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The map is deserialized before its Buildings list is scanned for the two stations; with
        /// several of one kind the last in the list wins, and with none the field keeps its current
        /// value.
        /// </summary>
        public void Deserialize()
        {
            var data = ScriptableObjectSingleton<Data.MissionConfig>.Instance.GetDataForKey(missionKey);
            progressionState.Deserialize(data);
            climateState.Deserialize(data);
            mapState.Deserialize();
            loadoutState.Deserialize();

            animalState.Deserialize();

            foreach (Building b in mapState.Buildings)
            {
                if (b is WaterRecyclerStation)
                {
                    WaterRecyclerStation = (b as WaterRecyclerStation);
                }

                if (b is AirRecyclerStation)
                {
                    AirRecyclerStation = (b as AirRecyclerStation);
                }
            }
        }
    }
}
