/*
 * Checks build-bar unlock conditions against a GameState for TemperateRiver, after the host has
 * run the main menu. Map lays out an 8×8 map tile by tile so the type counts are exact. The tests
 * then read each condition's GetProgress as a fraction of its required count. They also cover the
 * money and recycling tracking in BuildingUnlocksAuxState, fed with commands, a copy of that
 * state, and the hover text.
 */
using System.Collections.Generic;
using Data.BuildingButtonUnlockConditions;
using Global;
using Model;
using Model.Commands;
using Model.State;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Unlock/show rules of the build-bar buttons, measured on a game state (as the button's preview does).</summary>
    public class UiUnlockConditionTests : EngineTest
    {
        readonly GameState _state;

        public UiUnlockConditionTests()
        {
            Host.Program.Run("--frames", "20", "--dt", "0.5", "--data", DataPath); // the main menu, with its string table
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            // The tests that count tiles replace this state's mapState through Map first.
            _state = new GameState(Mission.TemperateRiver, null);
        }

        /// <summary>An 8×8 map of soil with the given tiles at its start.</summary>
        void Map(params (Type type, int count)[] tiles)
        {
            var map = new Tile[8, 8];
            int i = 0;
            foreach (var (type, count) in tiles)
                for (int n = 0; n < count; n++, i++) map[i / 8, i % 8] = new Tile(type, i / 8, i % 8);
            // Every index left up to 63 becomes Soil, so the map is always full.
            for (; i < 64; i++) map[i / 8, i % 8] = new Tile(Type.Soil, i / 8, i % 8);
            _state.mapState = new MapState(map, Vector2.zero);
        }

        [Fact]
        public void ProgressFollowsTheMapAndTheGameState()
        {
            var greenery = new TypeCountUnlockCondition { type = Type.Greenery, countRequired = 10 };
            var irrigators = new BuildingCountUnlockCondition { type = Type.Irrigator, countRequired = 4 };
            var tier2 = new TierReachedUnlockCondition { targetTier = 2 };

            Map((Type.Greenery, 4), (Type.Irrigator, 8));
            // 4 greenery tiles of 10 give 0.4, and 8 irrigator tiles give 0.5 of 4, that is, 2
            // buildings counted from 8 tiles.
            Assert.Equal(0.4f, greenery.GetProgress(_state), 4);
            Assert.Equal(0.5f, irrigators.GetProgress(_state), 4);
            Assert.Equal(0f, tier2.GetProgress(_state));

            Map((Type.Greenery, 12), (Type.Irrigator, 16));
            _state.progressionState.ChangeProgressionTier(3);
            // Greenery is not capped (12/10 = 1.2), while 16 irrigator tiles show exactly 1 and
            // tier 3 meets a target of 2 as 1.
            Assert.Equal(1.2f, greenery.GetProgress(_state), 4);
            Assert.Equal(1f, irrigators.GetProgress(_state), 4);
            Assert.Equal(1f, tier2.GetProgress(_state));
        }

        [Fact]
        public void OnlyWholeBuildingsCount()
        {
            var irrigators = new BuildingCountUnlockCondition { type = Type.Irrigator, countRequired = 4 };
            Map((Type.Irrigator, 11));

            // 11 irrigator tiles give the same 0.5 as 8, so the 3 leftover tiles add nothing.
            Assert.Equal(0.5f, irrigators.GetProgress(_state), 4);
        }

        [Fact]
        public void MoneyEarnedCountsOnlyIncomeWhileTracked()
        {
            var aux = _state.buildingUnlocksAuxState;
            // This income of 500 comes before StartTracking, so it does not count toward the
            // target.
            aux.UpdateTrackedWithCommand(new Command(new List<Delta>()) { currencyDelta = 500 });
            aux.StartTracking(BuildingUnlocksAuxState.Tracked.MoneyEarned, 1000);

            aux.UpdateTrackedWithCommand(new Command(new List<Delta>()) { currencyDelta = 250 });
            aux.UpdateTrackedWithCommand(new Command(new List<Delta>()) { currencyDelta = -400 });

            // Tracking starts at 1000, the income of 250 brings it to 750, and spending 400 leaves
            // it unchanged.
            Assert.Equal(750, aux.moneyCountLeft); // what MoneyEarnedCondition measures against its amount
        }

        [Fact]
        public void AStateCopyKeepsTheTrackedProgress()
        {
            // With no arguments, Map fills all 64 tiles with Soil.
            Map();
            var aux = _state.buildingUnlocksAuxState;
            // Tracking TypeRecycled with 3 and Turbine sets the recycling fields that the copy is
            // checked for below.
            aux.StartTracking(BuildingUnlocksAuxState.Tracked.TypeRecycled, 3, Type.Turbine);
            aux.hasRemovedOneFullyEmptyDredger = true;

            var copy = _state.GetCopyOfState().buildingUnlocksAuxState; // the undo snapshot and the previews are copies

            Assert.True(copy.isTrackingRecycling);
            Assert.Equal(3, copy.recyclingCountLeft);
            Assert.Equal(Type.Turbine, copy.recycledTypeToTrack);
            Assert.True(copy.hasRemovedOneFullyEmptyDredger);
        }

        [Fact]
        public void TheHoverTextNamesTheTarget()
        {
            var tier2 = new TierReachedUnlockCondition { targetTier = 2 };

            // The target tier appears inside a green color tag.
            Assert.Equal("Reach stage <color=green>2</color>.", tier2.GetUnlockHoverText());
        }
    }
}
