/*
 * Turns gameplay events into achievement unlocks. Callers report a won mission, a placed building,
 * a tile type change, animal happiness or a screenshot, and the matching Evaluate method checks
 * the game state and calls Achieve. Achieve hands the unlock to the serialized achievement
 * platform and logs it. Every public Evaluate method first returns when _platformHasAchievements
 * is false, and most catch and log any exception so a failed check never reaches the calling
 * gameplay code. EvaluateConditionsOnMapLoad replays the checks that saved profile progress can
 * support.
 */
using System;
using Utils;
using Data;
using Model;
using UnityEngine;
using Model.Buildings;
using Config;
using Global;
using Framework;
using Sirenix.Serialization;
using View.Tiles;
using View.Buildings;
using Controller;
using Model.State;

namespace External
{
    public class AchievementsHandler : MonoSingleton<AchievementsHandler>
    {
        /// <summary>
        /// Set through the OdinSerialize attribute; every unlock and the per-frame update go
        /// through this object.
        /// </summary>
        [OdinSerialize] public IAchievementPlatform achievementPlatform;

        /// <summary>
        /// Gate read by every entry point. It is false until Start runs, so calls made before then
        /// do nothing.
        /// </summary>
        private bool _platformHasAchievements;

        void Start()
        {
            // Set in Start, which runs after OnEnable, so the first OnEnable sees false and skips
            // Init. Init runs here for the first enable and in OnEnable on later re-enables.
            _platformHasAchievements = true;
            achievementPlatform.Init();
        }

        void OnEnable()
        {
            if (!_platformHasAchievements)
            {
                return;
            }
            
            achievementPlatform.Init();
        }

        /// <summary>
        /// Forwards the frame tick so the platform can run its own periodic work.
        /// </summary>
        void Update()
        {
            if (!_platformHasAchievements)
            {
                return;
            }
            
            achievementPlatform.Update();
        }

        /// <summary>
        /// The platform's return value is ignored, so the log line is written even when the
        /// platform declines the unlock, for example because it is already unlocked.
        /// </summary>
        void Achieve(Achievement achievement)
        {
            if (!_platformHasAchievements)
            {
                return;
            }
            
            achievementPlatform.CompleteAchievement(achievement);
            LogCompleteAchievement(achievement);
        }

        /// <summary>
        /// Grants the mission's completion achievement, then any mission-specific extra check, then
        /// the twenty-ideal-groups check. Missions without a case get no completion achievement but
        /// still reach the happiness check. A null gameState skips both state-dependent parts.
        /// Because one try block covers all steps, an exception in an extra check also skips the
        /// happiness check.
        /// </summary>
        public void EvaluateWonLevelAchievements(Mission mission, GameState gameState)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                switch (mission)
                {
                    case Mission.TemperateRiver:
                        Achieve(Achievement.CompleteTemperateRiver);
                        break;
                    case Mission.TemperateQuarry:
                        Achieve(Achievement.CompleteTemperateBSide);
                        break;
                    case Mission.TemperateHillAndDale:
                        Achieve(Achievement.CompleteTemperateHillAndDale);
                        break;
                    case Mission.TemperateBay:
                        Achieve(Achievement.CompleteTemperateBay);
                        break;
                    case Mission.TropicalIsland:
                        Achieve(Achievement.CompleteTropicalIsland);
                        break;
                    case Mission.TropicalArchipelago:
                        Achieve(Achievement.CompleteTropicalBSide);
                        if (gameState != null)
                        {
                            CheckArchipelagoOceanPercentageAchievement(gameState);
                        }
                        break;
                    case Mission.TropicalCaldera:
                        Achieve(Achievement.CompleteTropicalCaldera);
                        break;
                    case Mission.PolarVolcano:
                        Achieve(Achievement.CompletePolarVolcano);
                        if (gameState != null)
                        {
                            CheckPolarVolcanoLavaAchievement(gameState);
                        }
                        break;
                    case Mission.PolarFjord:
                        Achieve(Achievement.CompletePolarBSide);
                        break;
                    case Mission.SubpolarRiver:
                        Achieve(Achievement.CompleteSubpolarRiver);
                        break;
                    case Mission.CoastalCity:
                        Achieve(Achievement.CompleteCoastalCity);
                        break;
                    case Mission.IslandCity:
                        Achieve(Achievement.CompleteCityBSide);
                        break;
                    case Mission.ContinentalOutskirt:
                        Achieve(Achievement.CompleteContinentalOutskirt);
                        break;
                }

                if (gameState != null)
                {
                    var happyAnimalsCount = 0;
                    // Counts groups whose current happiness is Ideal, not individual animals; the
                    // achievement needs at least 20 such groups at the moment of the win.
                    foreach (var animalGroup in gameState.animalState.GetGroups())
                    {
                        if (animalGroup.GetCurrentHappinessState() == AnimalNeed.State.Ideal)
                            happyAnimalsCount++;
                    }

                    if (happyAnimalsCount >= 20)
                    {
                        Achieve(Achievement.AnimalHappinessHigh);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Resolves the player's saved progress from the campaign state manager and forwards to the
        /// overload that takes it.
        /// </summary>
        public void EvaluateCompletedRestorationCondition(Mission mission)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                EvaluateCompletedRestorationCondition(MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState, mission);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        
        /// <summary>
        /// Looks up the mission's region in the mission config and checks that region's
        /// restoration, so completing any mission re-checks its whole region.
        /// </summary>
        public void EvaluateCompletedRestorationCondition(MetaProgressState metaProgressState, Mission mission)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                var missionConfig = ScriptableObjectSingleton<MissionConfig>.Instance.GetDataForKey(mission);
                EvaluateCompletedRestorationCondition(metaProgressState, missionConfig.Region);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        
        /// <summary>
        /// Grants a region achievement once its restoration progress reaches 1. Subtracting
        /// Mathf.Epsilon is far below float precision near 1, so the test acts as progress &gt;= 1.
        /// Regions outside the four cases grant nothing.
        /// </summary>
        public void EvaluateCompletedRestorationCondition(MetaProgressState metaProgressState, Region region)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                if (metaProgressState.GetRegionRestorationProgress(region) >= 1f - Mathf.Epsilon)
                {
                    switch (region)
                    {
                        case Region.Temperate:
                            Achieve(Achievement.CompleteTemperateConditions);
                            break;
                        case Region.Tropical:
                            Achieve(Achievement.CompleteTropicalConditions);
                            break;
                        case Region.Polar:
                            Achieve(Achievement.CompletePolarConditions);
                            break;
                        case Region.City:
                            Achieve(Achievement.CompleteCityConditions);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Same full-progress test as the region check, applied to the global restoration value
        /// passed in.
        /// </summary>
        public void EvaluateGlobalProgressCondition(float restoration)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                if (restoration >= 1f - Mathf.Epsilon)
                {
                    Achieve(Achievement.HundredPercentRestored);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public void EvaluateConditionsOnMapLoad()
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                MetaProgressState metaProgressState = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState;

                // Uses only saved progress, so the per-mission calls pass a null game state and
                // skip the checks that need a live map.
                foreach (Mission mission in metaProgressState.completedMissions)
                {
                    EvaluateWonLevelAchievements(mission, null);
                }
                
                // Checks every value of Region, including any that have no achievement case.
                foreach (Region region in Enum.GetValues(typeof(Region)))
                {
                    EvaluateCompletedRestorationCondition(metaProgressState, region);
                }
                
                var restoration = metaProgressState.GetGlobalRestorationProgress();
                EvaluateGlobalProgressCondition(restoration);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Unwraps the view to its model building. This overload has no try block, so a null view
        /// throws here before the guarded overload runs.
        /// </summary>
        public void EvaluatePlaceBuildingCondition(ViewBuilding placedBuilding)
        {
            EvaluatePlaceBuildingCondition(placedBuilding.UnderlyingBuilding);
        }
        
        public void EvaluatePlaceBuildingCondition(Building placedBuilding)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                // Fires only when the placed building is a BurntBuilding and the static
                // Burnable.BurnCount has already reached 25; any other building type is ignored
                // regardless of the count.
                if (placedBuilding.Type == Model.Type.BurntBuilding && Burnable.BurnCount >= 25)
                {
                    Achieve(Achievement.BurnItAllDown);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Called for a group that reached ideal happiness. Bear groups also trigger the Goldilocks
        /// check, and then every group's territory is scanned for a tile where six ideal groups
        /// overlap.
        /// </summary>
        public void EvaluateAnimalGroupIdealHappyCondition(AnimalGroup animalGroup)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                if (animalGroup.type == AnimalType.Bear)
                {
                    CheckGoldilocksAchievement();
                }

                CheckPerfectLocationAchievement(animalGroup);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Only checks the newly added tile, and only while the expanding group is itself Ideal;
        /// the rest of its territory is left to the full scan in the ideal-happiness path.
        /// </summary>
        public void EvaluateAnimalGroupExpansionTileCondition(AnimalGroup animalGroup, Tile newTile)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                if (animalGroup.GetCurrentHappinessState() == AnimalNeed.State.Ideal)
                {
                    CheckPerfectLocationAchievement(newTile);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public void EvaluateTileTypeChangeCondition(Model.Type newType, Model.Type oldType)
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                // Only a change to Rock from River or Lava counts; any other pair does nothing.
                if (newType == Model.Type.Rock)
                {
                    if (oldType == Model.Type.River || oldType == Model.Type.Lava)
                    {
                        Achieve(Achievement.MinecraftRocks);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// No condition beyond the platform gate, so each call attempts the unlock.
        /// </summary>
        public void EvaluateScreenshotCondition()
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                Achieve(Achievement.AerialView);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        
        public void EvaluateAppreciateCondition()
        {
            try
            {
                if (!_platformHasAchievements)
                {
                    return;
                }
                
                Achieve(Achievement.Screensaver);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Reads the live game state from GameController rather than a passed state. It applies
        /// only on the TemperateRiver mission and needs at least three Bear groups that are Ideal
        /// at the same time.
        /// </summary>
        void CheckGoldilocksAchievement()
        {
            if (MonoSingleton<GameController>.Instance.GameState.missionKey != Mission.TemperateRiver)
                return;

            var idealBearsCount = 0;
            foreach (AnimalGroup animalGroup in MonoSingleton<GameController>.Instance.GameState.animalState.GetGroups())
            {
                if (animalGroup.type == AnimalType.Bear && animalGroup.GetCurrentHappinessState() == AnimalNeed.State.Ideal)
                    idealBearsCount += 1;
            }

            if (idealBearsCount >= 3)
            {
                Achieve(Achievement.Goldilocks);
            }
        }

        /// <summary>
        /// The float cast keeps the ratio fractional; integer division would give 0 until the whole
        /// map is sea. On a 64 by 64 map of 4096 tiles, 1639 ocean, ocean rock, coral or coral lab
        /// water tiles are needed, since 1638 gives about 0.3999.
        /// </summary>
        void CheckArchipelagoOceanPercentageAchievement(GameState gameState)
        {
            var seaCount = gameState.progressionState.GetCountOfTypes(gameState.mapState, Model.Type.Ocean, Model.Type.OceanRock, Model.Type.Coral, Model.Type.CoralLabWater);
            var totalTiles = GameConstants.MapSize * GameConstants.MapSize;

            if ((float) seaCount / totalTiles >= 0.4f)
            {
                Achieve(Achievement.OceanArchipelago);
            }
        }

        void CheckPolarVolcanoLavaAchievement(GameState gameState)
        {
            var lavaCount = gameState.progressionState.GetCountOfTypes(gameState.mapState, Model.Type.Lava, Model.Type.LavaSource);
            
            // The int count is compared with 15f, so 15 lava or lava source tiles are enough.
            if (lavaCount >= 15f)
            {
                Achieve(Achievement.LavaVolcano);
            }
        }
        
        /// <summary>
        /// Stops at the first territory tile that triggers the unlock, so the achievement is sent
        /// at most once per call.
        /// </summary>
        void CheckPerfectLocationAchievement(AnimalGroup animalGroup)
        {
            foreach (Tile tile in animalGroup.GetTerritory())
            {
                if (CheckPerfectLocationAchievement(tile))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Counts the groups in range of the tile that are Ideal. Six or more grants the unlock and
        /// returns true so the territory scan can stop.
        /// </summary>
        bool CheckPerfectLocationAchievement(Tile tile)
        {
            var groupsAroundTile = 0;
            foreach (AnimalGroup anotherAnimalGroup in tile.GetAnimalGroupsInRange())
            {
                if (anotherAnimalGroup.GetCurrentHappinessState() == AnimalNeed.State.Ideal)
                    groupsAroundTile += 1;
            }

            if (groupsAroundTile >= 6)
            {
                Achieve(Achievement.AnimalObservatoryIntersection);
                return true;
            }
                
            return false;
        }
        
        /// <summary>
        /// Colour and bold helpers from Utils mark the message; it records an attempt, not a
        /// confirmed unlock.
        /// </summary>
        void LogCompleteAchievement(Achievement achievement)
        {
            Debug.Log($"Tried to complete {achievement}".Bold().Cyan());
        }
    }
}
