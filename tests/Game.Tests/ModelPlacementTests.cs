using System.Collections.Generic;
using System.IO;
using Controller;
using Controller.Map;
using Global;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Placing a building: the placement rules of MapController and the command GameController runs.</summary>
    public class ModelPlacementTests : EngineTest
    {
        static GameController Game(Type ground = Type.Wasteland)
        {
            var game = MapScene.MainScene(MapScene.Grid(ground));
            Frames(1);
            return game;
        }

        static Building Place(GameController game, Type type, int x, int z)
        {
            var b = type.CreateBuilding(x, z);
            game.ExecuteCommand(new Command(b, true));
            return b;
        }

        [Fact]
        public void PlacingATurbineChargesItsCostPowersItsRangeAndAutosaves()
        {
            var game = Game();
            var turbine = Type.Turbine.CreateBuilding(10, 10);
            Assert.True(MapController.Instance.CanPlaceBuildingAtLocation(turbine, new Vector2Int(10, 10)));

            game.ExecuteCommand(new Command(turbine, true));

            var map = game.GameState.mapState;
            Assert.Equal(1000 - 50, game.GameState.currency);
            Assert.Equal(Type.Turbine, map.GetTile(10, 10).type);
            Assert.Same(turbine, map.GetBuildingAt(map.GetTile(10, 10)));
            Assert.True(map.GetTile(18, 10).HasResource(Resource.Power));
            Assert.False(map.GetTile(19, 10).HasResource(Resource.Power));
            Assert.True(File.Exists(Path.Combine(DataPath, "test", "Saves", "autosave.save")));
        }

        [Theory]
        [InlineData("offMap")]
        [InlineData("typeNotAllowed")]
        [InlineData("heightDiffersInFootprint")]
        [InlineData("radioactive")]
        [InlineData("onFire")]
        [InlineData("outsideRestriction")]
        public void AFootprintTileThatBreaksARuleRefusesPlacement(string rule)
        {
            var game = Game(Type.Soil);
            var map = game.GameState.mapState;
            var at = new Vector2Int(20, 20);
            var irrigator = Type.Irrigator.CreateBuilding(at.x, at.y);
            Assert.True(MapController.Instance.CanPlaceBuildingAtLocation(irrigator, at));

            var corner = map.GetTile(21, 21); // a footprint tile other than the root
            switch (rule)
            {
                case "offMap": irrigator = Type.Irrigator.CreateBuilding(63, 20); at = new Vector2Int(63, 20); break;
                case "typeNotAllowed": corner.type = Type.River; break;
                case "heightDiffersInFootprint": corner.height = 1; break;
                case "radioactive": corner.radioactivity = 1; break;
                case "onFire": corner.isOnFire = true; break;
                case "outsideRestriction": MapController.Instance.RestrictNextBuildingToOnlyTheseTiles(new HashSet<Tile> { map.GetTile(0, 0) }); break;
            }

            Assert.False(MapController.Instance.CanPlaceBuildingAtLocation(irrigator, at));
        }

        [Fact]
        public void ConsumersNeedAProviderInRangeWithAFreeConnection()
        {
            var game = Game();
            var turbine = (Turbine)Place(game, Type.Turbine, 30, 30);
            var far = Type.ToxinScrubber.CreateBuilding(50, 50);
            Assert.False(MapController.Instance.CanPlaceBuildingAtLocation(far, new Vector2Int(50, 50)));

            // The turbine takes four consumers; the fifth in range is refused.
            var spots = new[] { new Vector2Int(25, 25), new Vector2Int(25, 33), new Vector2Int(33, 25), new Vector2Int(33, 33), new Vector2Int(30, 24) };
            for (int i = 0; i < 4; i++)
            {
                var s = spots[i];
                Assert.True(MapController.Instance.CanPlaceBuildingAtLocation(Type.ToxinScrubber.CreateBuilding(s.x, s.y), s));
                Place(game, Type.ToxinScrubber, s.x, s.y);
            }
            Assert.Equal(4, turbine.GetCurrentConnectionCount());
            Assert.False(MapController.Instance.CanPlaceBuildingAtLocation(Type.ToxinScrubber.CreateBuilding(spots[4].x, spots[4].y), spots[4]));

            // A second turbine on a powered tile is refused and says why.
            var second = (Turbine)Type.Turbine.CreateBuilding(28, 36);
            Assert.False(MapController.Instance.CanPlaceBuildingAtLocation(second, new Vector2Int(28, 36)));
            Assert.Equal(CantPlaceReason.BadConnectivity, second.GetCantPlaceReason());
        }

        [Fact]
        public void ZenModeNeverTakesCurrency()
        {
            var game = Game();
            CampaignStateManager.Instance.PlayerProfileState.difficultyState.enableZenMode = true;
            Place(game, Type.Turbine, 10, 10);
            Assert.Equal(1000, game.GameState.currency);
        }

        [Theory]
        [InlineData(Type.Turbine, 120f, 60)]   // 50 * 1.2
        [InlineData(Type.ToxinScrubber, 110f, 20)] // 20 * 1.1 = 22, rounded to a multiple of 5
        public void CostFollowsTheDifficultyMultiplierInStepsOfFive(Type type, float multiplier, int cost)
        {
            var game = Game();
            CampaignStateManager.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier = multiplier;
            Assert.Equal(cost, type.CreateBuilding(0, 0).Cost);
        }
    }
}
