using Controller;
using Model;
using Model.Buildings;
using UnityEngine;
using View.Handlers;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>ClimateEffectsAndThresholdsHandler: condition payouts and the ideal-building bonus.</summary>
    public class ViewClimateRewardTests : ViewTest
    {
        [Fact]
        public void AQueuedConditionPaysItsRewardOnceFiveSecondsLater()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Wasteland));
            // The climate panel sits in Main inactive here (its meters are not under test); the payout sends leaves from it.
            MapScene.Add<ClimateInterfaceHandler>(c =>
            {
                c.climatePanelParent = new GameObject("ClimatePanel").transform;
                MapScene.Set(c, "resourceTornadoArchPoint", new GameObject("Arch").transform);
            }, active: false);
            MapScene.Add<ClimateEffectsAndThresholdsHandler>();
            var blackboard = game.GameState.climateState.ClimateBlackboard;
            int before = game.GameState.currency;

            blackboard.toPayOut.Add("SpawnOverheadBirds"); // the mission's condition, worth 100
            blackboard.toPayOut.Add("SpawnOverheadBirds");
            blackboard.toPayOut.Add("NoSuchCondition");
            Frames(45, 0.1f);
            Assert.Equal(before, game.GameState.currency);
            Assert.Empty(blackboard.toPayOut);

            Frames(10, 0.1f);
            Assert.Equal(before + 100, game.GameState.currency);
            blackboard.toPayOut.Add("SpawnOverheadBirds"); // already paid out
            Frames(60, 0.1f);
            Assert.Equal(before + 100, game.GameState.currency);
            AssertNoExceptionsFrom("ClimateEffectsAndThresholdsHandler");
        }

        [Theory]
        [InlineData(Type.Turbine, 10)]        // 50 * 0.2 = 10
        [InlineData(Type.ToxinScrubber, 5)]   // 20 * 0.2 = 4, to the nearest 5
        [InlineData(Type.Irrigator, 15)]      // 80 * 0.2 = 16, to the nearest 5
        public void TheIdealBuildingBonusIsAFifthOfTheCostToTheNearestFive(Type type, int bonus)
        {
            MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            var building = type.CreateBuilding(0, 0);
            Assert.Equal(bonus, ClimateEffectsAndThresholdsHandler.GetIdealBuildingValue(building));
        }
    }
}
