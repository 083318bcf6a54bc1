using Controller.Map;
using Model;
using Model.Buildings;
using Model.Commands;
using UnityEngine;
using View.Buildings;
using View.Buildings.Tier2;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Game rules that run inside building view components.</summary>
    public class BuildingViewRuleTests : EngineTest
    {
        /// <summary>The building's view as MapController instantiates it from its prefab (art left blank), placed.</summary>
        static T View<T>(Building building) where T : Component
        {
            var go = new GameObject(building.Type.ToString());
            go.SetActive(false);
            var view = go.AddComponent<ViewBuilding>();
            var rule = MapScene.Deserialized(go.AddComponent<T>());
            foreach (var f in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                if (f.FieldType == typeof(Transform) && f.IsDefined(typeof(SerializeField), false))
                {
                    var bone = new GameObject(f.Name).transform; // the model's bones
                    bone.SetParent(go.transform, false);
                    f.SetValue(rule, bone);
                }
            view.SetUnderlyingBuilding(building);
            go.SetActive(true);
            return rule;
        }

        [Fact]
        public void ARadiationCleanserTurnsRadioactiveWastelandToSoilEveryReload()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Wasteland));
            var map = game.GameState.mapState;
            map.GetTile(22, 20).radioactivity = 1; // radiation spread here
            map.GetTile(20, 25).radioactivity = 1; // out of range
            var building = Type.RadiationCleanser.CreateBuilding(20, 20);
            game.ExecuteCommand(new Command(building));

            var cleanser = View<ViewRadiationCleanser>(building);
            MapScene.Set(cleanser, "reloadTime", 1f);
            MapScene.Set(cleanser, "effect", cleanser.gameObject.AddComponent<ParticleSystem>());
            MapScene.Set(cleanser, "modelAnimation", cleanser.gameObject.AddComponent<Animation>());
            cleanser.PlaceBuilding(false);
            Frames(1);

            Assert.Equal(Type.Soil, map.GetTile(22, 20).type);
            Assert.Equal(Type.Wasteland, map.GetTile(21, 20).type); // not radioactive
            Assert.Equal(Type.Wasteland, map.GetTile(20, 25).type);
            Assert.True(MapController.Instance.GetGameplayTile(21, 20).CleansedTimer > 0); // spreading is held off in range

            map.GetTile(20, 22).radioactivity = 1;
            Frames(1, 0.5f);
            Assert.Equal(Type.Wasteland, map.GetTile(20, 22).type);
            Frames(1, 0.6f);
            Assert.Equal(Type.Soil, map.GetTile(20, 22).type);
        }

        [Fact]
        public void AWaterPumpPutsItsEngineOnTheFirstLevelLandBesideItAndFacesItsSpoutToTheRiverbed()
        {
            var tiles = MapScene.Grid(Type.Wasteland);
            for (int x = 10; x <= 15; x++) tiles[x, 10].type = Type.DryRiverbed;
            tiles[10, 9].height = 1; // the first candidate, but not level with the pump
            var game = MapScene.Live(tiles);
            var map = game.GameState.mapState;
            var pump = (Model.Buildings.Tier1.WaterPump)Type.WaterPump.CreateBuilding(10, 10);
            game.ExecuteCommand(new Command(pump));
            var view = View<ViewWaterpump>(pump);
            Frames(1);

            view.UpdateOnTileChange(MapController.Instance.GetGameplayTile(10, 10)); // the hover over the pump's tile
            view.PlaceBuilding(false);

            Assert.Equal(Type.WaterPumpEngine, map.GetTile(9, 10).type);
            Assert.Equal(Type.Wasteland, map.GetTile(10, 9).type);
            Assert.Equal((int)ViewWaterpump.Direction.BottomLeft, pump.GetRotation());
            Assert.Equal((int)ViewWaterpump.Direction.TopRight, pump.spoutRotation);
        }
    }
}
