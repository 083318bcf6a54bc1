/*
 * Drives per-tile terrain change from a table of ordered condition/result rules, keyed by tile
 * type. InitTypeRules builds the table once, and RunTileRules reads it after that. RunTileRules
 * takes a model Tile and looks up the gameplay tile at the same coordinates. It runs only the
 * first rule whose condition holds, then, in the City region, checks radiation separately. Results
 * rarely edit tiles directly: most build a Delta and queue it on
 * MapSyncController.AddToTileDeltas, and burning is the exception. The public helpers map a type
 * to the type it becomes when covered, excavated, raised or destroyed.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using External;
using Lib;
using Lib.Pathfinding;
using Model.Buildings;
using Model.Commands;
using Model.State;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;
using Type = Model.Type;
using Vector2Int = UnityEngine.Vector2Int;

namespace Model
{
    public static class TileRules
    {
        /// <summary>
        /// Pairs a test with an effect. Both receive the model tile and the gameplay tile at the
        /// same coordinates, because some checks read state from only one of them.
        /// </summary>
        private struct Rule
        {
            public readonly Func<Tile, GameplayTile, bool> Condition;
            public readonly Action<Tile, GameplayTile> Result;

            public Rule(Func<Tile, GameplayTile, bool> condition, Action<Tile, GameplayTile> result)
            {
                Condition = condition;
                Result = result;
            }
        }

        /// <summary>
        /// Holds one rule list per type. List order is priority, because RunTileRules stops at the
        /// first condition that returns true. It stays null until InitTypeRules runs, so calling
        /// RunTileRules earlier throws.
        /// </summary>
        private static Dictionary<Type, List<Rule>> _typeRules;

        /// <summary>
        /// Populates a dictionary for each type with a number of rules to determine if tile of that type should 
        /// change to other type of tiles under certain circumstances.
        /// </summary>
        public static void InitTypeRules()
        {
            _typeRules = new Dictionary<Type, List<Rule>>();
            // Rules are appended in the order of the if blocks below. For example, a type that
            // both WillWaterCleanse and CanBurn tries the greening rule before the fire rule.
            foreach (Type type in Enum.GetValues(typeof(Type)))
            {
                InitRulesForType(type);
                if (type == Type.DeadForest)
                {
                    // For DeadForest, regrowth is tested before the tree-prop cleanup, so a tile
                    // that can regrow never reaches the cleanup rule in that pass.
                    _typeRules[Type.DeadForest].Add(new Rule(ShouldTreeGrowBack, (t, gT) => ChangeTileToType(gT, Type.Forest)));
                    _typeRules[Type.DeadForest].Add(new Rule((t, gT) => gT.hasTree, (t, gT) => MonoSingleton<PersistentPropsController>.Instance.RemoveAllGreenAt(gT.X, gT.Z)));
                }

                if (type == Type.Forest)
                {
                    // This is the first rule added for Forest. While gT.hasTree holds, it matches
                    // before any later Forest rule, so those rules are not reached.
                    _typeRules[type].Add(new Rule((t, gT) => gT.hasTree, (t, gT) => MonoSingleton<PersistentPropsController>.Instance.MakeCompletelyGreenAt(gT.X, gT.Z)));
                }
                
                if (type.WillWaterCleanse())
                {
                    _typeRules[type].Add(new Rule(ShouldTurnGreenBecauseNextToWater, (t, gT) => ChangeTileToType(gT, Type.Greenery)));
                }

                if (type.CanBurn())
                {
                    _typeRules[type].Add(new Rule(ShouldFireSpreadHere, (t, gT) => ChangeTileToFire(gT)));
                }

                if (type == Type.Greenery)
                {
                    _typeRules[Type.Greenery].Add(new Rule(ShouldTurnToAsh, (t, gT) => ChangeTileToType(gT, Type.Ash)));
                }

                if (type.IsSnowy())
                {
                    _typeRules[type].Add(new Rule(ShouldSnowMelt, (t, gT) => MeltSnowIceAtTile(gT)));
                }

                if (type == Type.Ice)
                {
                    _typeRules[Type.Ice].Add(new Rule(ShouldIceMelt, (t, gT) => MeltSnowIceAtTile(gT)));
                }

                if (type == Type.BurntBuilding)
                {
                    _typeRules[Type.BurntBuilding].Add(new Rule(ShouldBurntBuildingTurnToAsh, (t, gT) => ChangeTileToType(gT, Type.Ash)));
                }

                if (type == Type.Ocean)
                {
                    // The ice is given height 0. The kelp, rock and height rules added below rank
                    // after this one for Ocean.
                    _typeRules[Type.Ocean].Add(new Rule(ShouldTurnToIce, (t, gT) => ChangeTileToType(gT, Type.Ice, 0)));
                }

                if (type is Type.Ocean or Type.ConcreteCleanWater)
                {
                    _typeRules[type].Add(new Rule(ShouldTurnToKelp, (t, gT) => ChangeTileToType(gT, Type.Kelp)));
                }

                if (type.IsOcean())
                {
                    _typeRules[type].Add(new Rule(ShouldOceanGetRock, (t, gT) => ChangeTileToType(gT, Type.OceanRock, -1)));
                    // The lambda captures this iteration's type, so the tile keeps its type and
                    // only its height is set to -1.
                    _typeRules[type].Add(new Rule(ShouldOceanHeightChange, (t, gT) => ChangeTileToType(gT, type, -1)));
                }

                if (type.WillRainChange())
                {
                    _typeRules[type].Add(new Rule(ShouldTileChangeDueToRain, ChangeTileDueToRain));
                }

                if (type.WillSnowChange())
                {
                    _typeRules[type].Add(new Rule(ShouldTileChangeDueToSnow, ChangeTileDueToSnow));
                }

                if (type == Type.River)
                {
                    // Besides queueing the change to Rock, this reports the River-to-Rock
                    // transition to the achievements handler.
                    _typeRules[type].Add(new Rule(ShouldTurnToRock, (t, gT) => { ChangeTileToType(gT, Type.Rock); MonoSingleton<AchievementsHandler>.Instance.EvaluateTileTypeChangeCondition(Type.Rock, Type.River); }));
                }
            }
        }

        /// <summary>
        /// Keeps any existing list for the key, so rules already added for that type are not
        /// discarded.
        /// </summary>
        private static void InitRulesForType(Type type)
        {
            if (!_typeRules.ContainsKey(type))
            {
                _typeRules[type] = new List<Rule> ();
            }
        }
        
        /// <summary>
        /// Any type without an entry simply skips the rule pass. The radiation step below is
        /// independent of it and runs even when a rule fired.
        /// </summary>
        public static void RunTileRules(Tile t)
        {
            var gT = MonoSingleton<MapController>.Instance.GetGameplayTile(t.x, t.z);
            if (_typeRules.TryGetValue(gT.type, out var rules))
            {
                foreach (Rule rule in rules)
                {
                    if (rule.Condition(t, gT))
                    {
                        rule.Result.Invoke(t, gT);
                        // Only one rule fires per call. Its queued delta has not been applied yet,
                        // so later rules would still see the old type.
                        break;
                    }
                }
            }

            if (MonoSingleton<GameController>.Instance.Region == Region.City)
            {
                // Becoming radioactive takes priority. Cut-off is only checked for tiles that did
                // not just qualify.
                if (ShouldBecomeRadioactive(t, gT))
                {
                    ChangeTileRadiation(gT, 1);
                }
                else if (IsRadiationCutOff(t, gT))
                {
                    ChangeTileRadiation(gT, 0);
                }
            }
        }

        /// <summary>
        /// Burning starts on the gameplay tile immediately. The fire delta is queued only when the
        /// change was not started by the player.
        /// </summary>
        public static void ChangeTileToFire(GameplayTile vT, bool playerInitialized = false, int currencyDelta = 0)
        {
            var modelTile = MonoSingleton<MapController>.Instance.MapState.GetTile(vT.X, vT.Z);
            var fireDelta = new Delta(modelTile, modelTile.type, fireDelta: 1);
            
            vT.burnable.StartBurning();

            if(!playerInitialized)
                MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(fireDelta, 0);
        }

        /// <summary>
        /// Reverts snow or ice to the type recorded beneath it. When that type is ocean, the height
        /// is capped at -1: height 0 becomes -1, while -3 stays -3.
        /// </summary>
        private static void MeltSnowIceAtTile(GameplayTile gT)
        {
            var t = MonoSingleton<MapController>.Instance.MapState.GetTile(gT.X, gT.Z);
            var typeBeneath = GetTypeBeneathAtTile(t);
            var delta = typeBeneath.IsOcean()
                ? new Delta(t, typeBeneath, newHeight: Mathf.Min(t.height, -1))
                : new Delta(t, typeBeneath);

            MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, 0);
        }

        public static Type GetTypeBeneathAtTile(Tile t)
        {
            return MonoSingleton<MapController>.Instance.MapState.GetTypeBeneath(t.x, t.z);
        }

        /// <summary>
        /// Snow always leaves Greenery underneath and Ice always leaves Ocean. Any other covering
        /// keeps the covered type.
        /// </summary>
        public static Type GetTypeToPutBeneathWhenCovered(Type coveredType, Type coveringType)
        {
            if (coveringType == Type.Snow)
            {
                return  Type.Greenery;
            }

            if (coveringType == Type.Ice)
            {
                return Type.Ocean;
            }

            return coveredType;
        }

        /// <summary>
        /// When no height is given, the default -99 is passed to the Delta unchanged. The second
        /// argument to AddToTileDeltas is 1 only when the new type WillGenerateCurrency.
        /// </summary>
        private static void ChangeTileToType(GameplayTile gT, Type type, int height = -99)
        {
            var modelTile = MonoSingleton<MapController>.Instance.MapState.GetTile(gT.X, gT.Z);
            var delta = new Delta(modelTile, type, newHeight: height);
            MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, type.WillGenerateCurrency() ? 1 : 0);
        }

        /// <summary>
        /// Queues a delta on the tile's current type with radioactivityDelta set to radLevel (1 or
        /// 0). Only a positive level also degrades the tile through ChangeTileDueToRadiation.
        /// </summary>
        private static void ChangeTileRadiation(GameplayTile gT, int radLevel)
        {
            var modelTile = MonoSingleton<MapController>.Instance.MapState.GetTile(gT.X, gT.Z);
            var delta = new Delta(modelTile, modelTile.type, radioactivityDelta: radLevel);
            MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, 0);
            if (radLevel > 0)
                ChangeTileDueToRadiation(modelTile, gT);
        }

        private static bool ShouldTurnGreenBecauseNextToWater(Tile t, GameplayTile vT)
        {
            // There are two routes to greening. A river neighbour counts in every mission except
            // CoastalCity and IslandCity. A clean-ocean neighbour counts only while the
            // OceanCleansAdjacent blackboard flag is set.
            if (!vT.type.WillWaterCleanse()) return false;
            if (HasOneOfFourNeighboursWithCondition(vT, TypeExtensions.ContainsRiver) && MonoSingleton<GameController>.Instance.Mission != Mission.CoastalCity && MonoSingleton<GameController>.Instance.Mission != Mission.IslandCity)
            {
                return true;
            }

            if (MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue("OceanCleansAdjacent") && HasOneOfFourNeighboursWithCondition(vT, TypeExtensions.IsCleanOcean))
            {
                return true;
            }

            return false;
        }

        private static bool ShouldFireSpreadHere(Tile t, GameplayTile vT)
        {
            // It is enough for either the gameplay type or the model type to be burnable. The
            // neighbour on fire must be at the same height, and a tile already burning in either
            // view is never re-ignited.
            if ((vT.type.CanBurn() || t.type.CanBurn()) && HasOneOfFourNeighboursOnFire(vT))
            {
                return !t.isOnFire && !vT.isOnFire;
            }

            return false;
        }

        private static bool ShouldTileChangeDueToRain(Tile t, GameplayTile vT)
        {
            // Requires the gameplay type to be rain-changeable, the climate restored and rain
            // falling. The tile must also not be listed in tilesToReplaceWithLake, and a null list
            // counts as not listed.
            if (vT.type.WillRainChange() && MonoSingleton<GameController>.Instance.GameState.climateState.IsClimateRestored && MonoSingleton<WeatherHandler>.Instance.RainAndLightning.IsRaining
                                         && (MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake == null || !MonoSingleton<MapController>.Instance.MapState.tilesToReplaceWithLake.Contains(new Vector2Int(t.x, t.z))))
            {
                // Dry riverbeds and lava convert on every qualifying call. Other types convert
                // with a 7.5% chance per call.
                if (vT.type == Type.DryRiverbed || vT.type.IsLavaType())
                {
                    return true;
                }

                return Random.value < 0.075f;
            }

            return false;
        }

        /// <summary>
        /// Any rain-changeable type not named in the switch becomes Greenery.
        /// </summary>
        private static void ChangeTileDueToRain(Tile t, GameplayTile gT)
        {
            Delta delta;
            switch (gT.type)
            {
                case Type.DryRiverbed:
                    delta = new Delta(t, Type.River);
                    break;
                case Type.DirtyOcean:
                    delta = new Delta(t, Type.Ocean);
                    break;
                case Type.Concrete:
                    delta = new Delta(t, Type.ConcreteCleanWater);
                    break;
                case Type.Rubble:
                    delta = new Delta(t, Type.RubbleCleanWater);
                    break;
                case Type.Lava:
                case Type.LavaSource:
                    delta = new Delta(t, Type.Rock);
                    break;
                default:
                    delta = new Delta(t, Type.Greenery);
                    break;
            }
            
            MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, delta.newType.WillGenerateCurrency() ? 1 : 0);
        }

        private static bool ShouldTileChangeDueToSnow(Tile t, GameplayTile vT)
        {
            // Applies only in the Polar region while the weather effect is playing.
            if (vT.type.WillSnowChange() && (MonoSingleton<GameController>.Instance.Region == Region.Polar && MonoSingleton<WeatherHandler>.Instance.Weather.IsPlaying))
            {
                if (vT.type == Type.DryRiverbed || vT.type.IsLavaType())
                {
                    // Dry riverbeds and lava always convert, except in the PolarVolcano mission
                    // before progression tier 3.
                    return !(MonoSingleton<GameController>.Instance.Mission == Mission.PolarVolcano && MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier < 3);
                }

                return Random.value < 0.075f;
            }

            return false;
        }

        private static void ChangeTileDueToSnow(Tile t, GameplayTile gT)
        {
            // The delta starts null because two cases may produce nothing: River below tier 3, and
            // Greenery that MapData.CanBeSnow rejects. In those cases nothing is queued.
            Delta delta = null;
            switch (gT.type)
            {
                case Type.DryRiverbed:
                    delta = new Delta(t, Type.River);
                    break;
                case Type.River:
                    // Here the GameController instance is tested for presence before its
                    // progression tier is read.
                    if (MonoSingleton<GameController>.Instance && MonoSingleton<GameController>.Instance.GameState.progressionState.ProgressionTier >= 3)
                        delta = new Delta(t, Type.Ice);
                    break;
                case Type.DirtyOcean:
                    delta = new Delta(t, Type.Ocean);
                    break;
                case Type.Lava:
                case Type.LavaSource:
                    delta = new Delta(t, Type.Rock);
                    break;
                case Type.Greenery:
                    if (MonoSingleton<GameController>.Instance.GameState.climateState.MapData.CanBeSnow(t))
                        delta = new Delta(t, Type.Snow);
                    break;
                case Type.DirtySnow:
                    delta = new Delta(t, Type.Snow);
                    break;

                default:
                    delta = new Delta(t, Type.Greenery);
                    break;
            }

            if (delta != null)
            {
                MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, delta.newType.WillGenerateCurrency() ? 1 : 0);
            }
        }

        /// <summary>
        /// Called only when radiation is being raised. Land vegetation other than Sunflower
        /// degrades to Concrete when its old type was concrete, and to Wasteland otherwise.
        /// </summary>
        private static void ChangeTileDueToRadiation(Tile t, GameplayTile gT)
        {
            Delta delta = null;
            if (t.type.IsLandVegetation() && t.type != Type.Sunflower)
            {
                if (t.oldType.IsConcrete())
                    delta = new Delta(t, Type.Concrete);
                else
                    delta = new Delta(t, Type.Wasteland);
            }

            else if (t.type.IsCleanOcean())
            {
                // These checks are separate ifs rather than else-ifs, so if several matched, the
                // last one would win. The final check reads the gameplay tile's type for
                // RubbleLagoon.
                if (t.type == Type.Ocean)
                    delta = new Delta(t, Type.DirtyOcean);
                if (t.type == Type.ConcreteCleanWater)
                    delta = new Delta(t, Type.Concrete);
                if (t.type == Type.Lagoon && t.HasConcreteHeight())
                    delta = new Delta(t, Type.Concrete);
                if (t.type == Type.Lagoon && !t.HasConcreteHeight())
                    delta = new Delta(t, Type.DirtyOcean);
                if (t.type == Type.RubbleCleanWater || gT.type == Type.RubbleLagoon)
                    delta = new Delta(t, Type.Rubble);
            }

            if (delta != null)
                MonoSingleton<MapSyncController>.Instance.AddToTileDeltas(delta, 0);
        }
        
        private static bool ShouldTreeGrowBack(Tile tile, GameplayTile gT)
        {
            // Dead forest regrows when any of its four neighbours is land vegetation.
            return gT.type == Type.DeadForest && HasOneOfFourNeighboursWithCondition(gT, t => t.IsLandVegetation());
        }

        private static bool ShouldSnowMelt(Tile tile, GameplayTile gT)
        {
            if (!gT.type.IsSnowy()) return false;
            // A FlashFreezer in range blocks melting in every region.
            if (gT.UnderlyingTile.GetBuildingOfTypeInRange(Type.FlashFreezer) != null) return false;

            GameState gameState = MonoSingleton<GameController>.Instance.GameState;
            // The Polar checks are ordered. A restored climate or tutorial video recording stops
            // melting. The SnowMelts flag gives a 50% chance before the heat tests run. Otherwise,
            // melting needs Heat on the underlying tile, a neighbour that melts adjacent snow, or
            // a same-height neighbour on fire. Outside Polar, the chance is a flat 50%.
            if (gameState.MissionData.Region == Region.Polar)
            {
                if (gameState.climateState.IsClimateRestored) return false;
                if (GameController.LoadMode == LoadMode.TutorialVideoRecording) return false;
                if (MonoSingleton<GameController>.Instance.GameState.climateState.ClimateBlackboard.GetValue("SnowMelts")) return Random.value < 0.5f;
                if (gT.UnderlyingTile.HasResource(Resource.Heat) || HasOneOfFourNeighboursWithCondition(gT, TypeExtensions.WillMeltAdjacentSnow) || HasOneOfFourNeighboursOnFire(gT)) return true;
            }
            else
            {
                return Random.value < 0.5f;
            }

            return false;
        }

        /// <summary>
        /// Ice never melts in the Polar region or next to a FlashFreezer in range. Elsewhere it
        /// melts with a 50% chance per call.
        /// </summary>
        private static bool ShouldIceMelt(Tile tile, GameplayTile gT)
        {
            if (gT.type != Type.Ice) return false;
            if (gT.UnderlyingTile.GetBuildingOfTypeInRange(Type.FlashFreezer) != null) return false;

            GameState gameState = MonoSingleton<GameController>.Instance.GameState;
            if (gameState.MissionData.Region == Region.Polar)
            {
                return false;
            }

            return Random.value < 0.5f;
        }
        
        private static bool ShouldBurntBuildingTurnToAsh(Tile tile, GameplayTile gT)
        {
            if (gT.type != Type.BurntBuilding) return false;
            // A burnt building becomes Ash only once no building remains on the gameplay tile.
            return gT.Building == null;
        }

        private static bool ShouldTurnToAsh(Tile t, GameplayTile gT)
        {
            // An adjacent river protects greenery from lava, even when lava is also adjacent.
            return gT.type == Type.Greenery && HasOneOfFourNeighboursWithCondition(gT, TypeExtensions.IsLavaType) && !HasOneOfFourNeighboursWithCondition(gT, TypeExtensions.ContainsRiver);
        }

        private static bool ShouldTurnToRock(Tile t, GameplayTile gT)
        {
            return gT.type == Type.River && HasOneOfFourNeighboursWithCondition(gT, TypeExtensions.IsLavaType);
        }

        private static bool ShouldTurnToIce(Tile t, GameplayTile gT)
        {
            return gT.type == Type.Ocean && MonoSingleton<GameController>.Instance.GameState.climateState.MapData.CanBeIce(t);
        }

        private static bool ShouldTurnToKelp(Tile t, GameplayTile gT)
        {
            // Kelp needs ocean or concrete clean water at depth -2 or lower, and MapData.CanBeKelp
            // must allow it.
            return (gT.type == Type.Ocean || gT.type == Type.ConcreteCleanWater) && gT.height <= -2 && MonoSingleton<GameController>.Instance.GameState.climateState.MapData.CanBeKelp(t);
        }
        
        /// <summary>
        /// A tile is skipped while its cleanse timer is running or when it is already radioactive.
        /// It becomes radioactive only if all of the following hold: a broken depot is in range, a
        /// four-way neighbour is radioactive, no neighbour is a Sunflower, and a path to the depot
        /// exists.
        /// </summary>
        private static bool ShouldBecomeRadioactive(Tile t, GameplayTile gT)
        {
            if (gT.CleansedTimer > 0) return false;
            if (t.radioactivity > 0) return false;
            var depotInRange = t.GetBuildingOfTypeInRange(Type.RadioactiveDepotBroken);
            if (depotInRange != null && HasOneOfFourNeighboursRadioactiveNeighbours(gT))
            {
                return !HasOneOfFourNeighboursWithCondition(gT, type => type == Type.Sunflower) && HasPathBackToRadioactiveDepot(gT, depotInRange);
            }

            return false;
        }

        private static bool IsRadiationCutOff(Tile t, GameplayTile gT)
        {
            // Only radioactive tiles can be cut off. This happens when no broken depot is in range
            // any more, or when a Heliocage is in range.
            if (t.radioactivity <= 0) return false;
            if (t.GetBuildingOfTypeInRange(Type.RadioactiveDepotBroken) == null) return true;
            if (t.GetBuildingOfTypeInRange(Type.Heliocage) != null) return true;
            return false;
        }

        private static bool HasPathBackToRadioactiveDepot(GameplayTile gT, Building depot)
        {
            var dT = MonoSingleton<MapController>.Instance.GetGameplayTile(depot.x, depot.z);
            // Pathfinds from this tile to the depot's gameplay tile with Type.Radiation. Success
            // means the depot tile appears in the returned path.
            return Pathfinder.Pathfind(gT, dT, false, false, false, false, Type.Radiation).Contains(dT);
        }
        
        private static bool ShouldOceanGetRock(Tile t, GameplayTile gT)
        {
            // Only submerged ocean (height below 0) turns to rock. It needs a lava-type neighbour
            // on one of the four sides, and the result is an OceanRock tile at height -1.
            if (!gT.type.IsOcean()) return false;
            if (gT.height >= 0) return false;

            foreach (var adjTile in gT.GetFourAdjNeighbourTiles())
            {
                if (adjTile.neighbour.type.IsLavaType())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies only in the TropicalArchipelago mission. Ocean at -2 or deeper rises to -1 when
        /// any of its eight neighbours is something other than ocean or one of the listed water
        /// structures. For example, a -3 ocean tile beside Greenery is queued at -1, while a -1
        /// tile never changes.
        /// </summary>
        private static bool ShouldOceanHeightChange(Tile t, GameplayTile gT)
        {
            if (!gT.type.IsOcean()) return false;
            if (gT.height >= 0) return false;
            if (MonoSingleton<GameController>.Instance == null) return false;
            if (MonoSingleton<GameController>.Instance.Mission != Mission.TropicalArchipelago) return false;
            if (gT.height <= -2)
            {
                foreach (var adjTile in gT.GetEightAdjNeighbourTiles())
                {
                    if (!(adjTile.neighbour.type.IsOcean() || adjTile.neighbour.type == Type.UnderseaDredger || adjTile.neighbour.type == Type.TidalTurbine || adjTile.neighbour.type == Type.ToxinScrubber || adjTile.neighbour.type == Type.Ice))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Wetland is checked before ContainsRiverOrWetlands, so it becomes River instead of
        /// keeping its type. Types that are neither river, wetland nor ocean become DryRiverbed.
        /// </summary>
        public static Type GetExcavatedType(Type type)
        {
            if (type == Type.Fissure) return Type.Fissure;
            if (type == Type.Wetland) return Type.River;
            if (type.ContainsRiverOrWetlands() || type.IsOcean()) return type;

            return Type.DryRiverbed;
        }

        /// <summary>
        /// Listed water types become Greenery and OceanRock becomes Rock. Every other type becomes
        /// Wasteland.
        /// </summary>
        public static Type GetLandRaiseType(Type type)
        {
            switch (type)
            {
                case Type.Ocean:
                case Type.Coral:
                case Type.Kelp:
                case Type.CoralLabWater:
                    return Type.Greenery;
                case Type.OceanRock:
                    return Type.Rock;
                default:
                    return Type.Wasteland;
            }
            
        }

        /// <summary>
        /// Returns None for any type without a destroyed form.
        /// </summary>
        public static Type GetBuildingTypeWhenDestroyed(Type type)
        {
            if (type == Type.Fissure) return Type.LavaSource;
            if (type == Type.Skyscraper) return Type.SkyscraperShell;
            if (type == Type.BambooNursery) return Type.SkyscraperBamboo;
            if (type == Type.RadioactiveDepot) return Type.RadioactiveDepotBroken;

            return Type.None;
        }

        /// <summary>
        /// Stops at the first of the four orthogonal neighbours whose type satisfies the condition.
        /// It returns false when none does.
        /// </summary>
        private static bool HasOneOfFourNeighboursWithCondition(GameplayTile viewTile, Func<Type, bool> condition)
        {
            bool conditionSatisfied = false;
            foreach (var adjTile in viewTile.GetFourAdjNeighbourTiles())
            {
                if (condition.Invoke(adjTile.neighbour.type))
                {
                    conditionSatisfied = true;
                    break;
                }
            }

            return conditionSatisfied;
        }

        private static bool HasOneOfFourNeighboursRadioactiveNeighbours(GameplayTile viewTile)
        {
            bool conditionSatisfied = false;
            foreach (var adjTile in viewTile.GetFourAdjNeighbourTiles())
            {
                if (adjTile.neighbour.radioactivity > 0)
                {
                    conditionSatisfied = true;
                    break;
                }
            }

            return conditionSatisfied;
        }

        /// <summary>
        /// A burning neighbour only counts when it is at the same height as this tile.
        /// </summary>
        private static bool HasOneOfFourNeighboursOnFire(GameplayTile viewTile)
        {
            foreach (var adjTile in viewTile.GetFourAdjNeighbourTiles())
            {
                if (adjTile.neighbour.isOnFire && adjTile.neighbour.height == viewTile.height)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes each neighbour's type and height to the condition. When inclUnderlyingTiles is
        /// set, it also tests that neighbour's underlying type and height, and either match is
        /// enough.
        /// </summary>
        private static bool HasOneOfFourNeighboursWithCondition(GameplayTile viewTile, Func<Type, int, bool> condition, bool inclUnderlyingTiles)
        {
            bool conditionSatisfied = false;
            foreach (var adjTile in viewTile.GetFourAdjNeighbourTiles())
            {
                if (condition.Invoke(adjTile.neighbour.type, adjTile.neighbour.height))
                {
                    conditionSatisfied = true;
                    break;
                }

                if (inclUnderlyingTiles && condition.Invoke(adjTile.neighbour.UnderlyingType, adjTile.neighbour.UnderlyingTile.height))
                {
                    conditionSatisfied = true;
                    break;
                }
            }

            return conditionSatisfied;
        }
    }
}
