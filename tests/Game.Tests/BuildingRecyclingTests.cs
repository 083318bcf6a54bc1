using Global;
using Model;
using Model.Buildings;
using Model.Buildings.Tier3;
using Model.Commands;
using Controller;
using Lib.Recyclers;
using UnityEngine;
using View.Buildings.Tier3;
using View.Handlers;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Tier 3 recycling buildings.</summary>
    public class BuildingRecyclingTests : ViewTest
    {
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 30 + 25)] // half the first silo's cost plus what it stored
        public void ARecyclingSiloStoresWhatItRecyclesAndRecyclesOtherSilosOnlyWhenChainingIsOn(bool chaining, int secondStores)
        {
            var game = MapScene.Live(MapScene.Grid(Type.Wasteland)); // a recycled silo re-syncs the tiles it locked
            CampaignStateManager.Instance.PlayerProfileState.settingsState.SetBoolSetting("RecyclingSiloChaining", chaining);
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(10, 10)));
            var map = game.GameState.mapState;

            var first = (RecyclingSilo)Type.RecyclingSilo.CreateBuilding(12, 10);
            game.ExecuteCommand(new Command(first));
            Assert.Equal(25, first.storedResources);
            Assert.Null(map.GetBuildingAt(map.GetTile(10, 10)));

            var second = (RecyclingSilo)Type.RecyclingSilo.CreateBuilding(16, 10);
            game.ExecuteCommand(new Command(second));

            Assert.Equal(secondStores, second.storedResources);
            Assert.Equal(!chaining, map.Buildings.Contains(first));
        }
    
        public override void Dispose()
        {
            Data.WaterTextureHolder.Instance.WaterMapping.Remove(Type.LoadingPort);
            base.Dispose();
        }

        [Fact]
        public void TheWaterRecyclerBoatSailsToTheNearestLoadingPortAndRecyclesAroundItForMoney()
        {
            var tiles = MapScene.Grid(Type.Rock); // no land for the river to green, so the pay-out is the only income
            for (int x = 4; x <= 30; x++) tiles[x, 10].type = Type.River;
            var game = Live(tiles);
            var map = game.GameState.mapState;
            var turbine = Type.Turbine.CreateBuilding(12, 12);
            game.ExecuteCommand(new Command(turbine));
            // The water asset's entry for a port (its plainest form holds river and riverbed only).
            Data.WaterTextureHolder.Instance.WaterMapping[Type.LoadingPort] = new Data.WaterTextureHolder.WaterData { WaterLayer = View.Effects.ShaderHelper.WaterLayer.River };
            var portView = BuildingPrefab(Type.LoadingPort);
            portView.gameObject.AddComponent<ViewLoadingPort>();
            portView.gameObject.AddComponent<Animator>();
            game.PlaceBuilding(Type.LoadingPort.CreateBuilding(12, 10), playPlacementEffects: false);
            game.PlaceBuilding(Type.LoadingPort.CreateBuilding(30, 10), playPlacementEffects: false); // farther away
            UIHandler.Instance.noPathArrow = MapScene.Add<View.UiHelpers.AlertArrow>();
            var before = game.GameState.currency;

            var boat = MapScene.Add<WaterRecycler>(w => w.boat = w.gameObject.AddComponent<Animation>());
            boat.transform.position = new Vector3(5, 0, 10);
            Frames(12, 0.25f);
            Assert.Same(Controller.Map.MapController.Instance.GetGameplayTile(12, 10), boat.CurrentTile); // the nearer port
            Assert.Null(map.GetBuildingAt(map.GetTile(12, 12)));
            Frames(16, 0.25f); // the loading animation, then the pay-out

            Assert.Equal(before + 25, game.GameState.currency);
            Assert.Same(boat, game.waterRecycler);
        }
    
        [Fact]
        public void TheAirRecyclerDroneFliesToABeaconAndRecyclesAroundItForMoney()
        {
            var game = Live(MapScene.Grid(Type.Rock)); // no ground that changes by itself, so the pay-out is the only income
            var map = game.GameState.mapState;
            game.ExecuteCommand(new Command(Type.Turbine.CreateBuilding(20, 22)));
            var beacon = BuildingPrefab(Type.StandaloneRecyclingBeacon);
            beacon.powerCablePoint = new GameObject("CablePoint").transform;
            beacon.powerCablePoint.SetParent(beacon.transform, false);
            game.PlaceBuilding(Type.StandaloneRecyclingBeacon.CreateBuilding(20, 20), playPlacementEffects: false);
            var before = game.GameState.currency;

            var drone = MapScene.Add<AirRecycler>(a =>
            {
                a.transform.position = new Vector3(10, 0, 20);
                MapScene.Set(a, "launchTotalDuration", 1f);
                MapScene.Set(a, "anim", a.gameObject.AddComponent<Animation>());
                foreach (var f in new[] { "seedbox", "seedboxMagnet", "seedboxBox" }) MapScene.Set(a, f, new GameObject(f));
                MapScene.Set(a, "seedboxCable", a.gameObject.AddComponent<LineRenderer>());
            });
            Frames(60, 0.1f); // launch, flight, descent
            Assert.Null(map.GetBuildingAt(map.GetTile(20, 22)));
            Assert.False(drone.IsAtHome);
            Frames(30, 0.1f); // the pay-out after the recycling animation

            Assert.Equal(before + 25, game.GameState.currency);
            Assert.Same(drone, game.airRecycler);
        }
    }
}
