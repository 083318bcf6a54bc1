using System.Collections.Generic;
using Controller;
using Data;
using Data.Climate;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Commands;
using Model.State;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Climate parameters on their 0-1000 scale and the thresholds that set blackboard keys.</summary>
    public class ModelClimateTests : EngineTest
    {
        [Fact]
        public void GreeneryRaisesHumidityPastTheMissionThresholdAndQueuesItsPayout()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Soil));
            Frames(1);
            var climate = game.GameState.climateState;
            var humidity = game.GameState.MissionData.climateData.parametersPresent[1].parameter;
            Assert.Equal(200f, climate.ClimateParameters[humidity]); // 20% of 0-100

            var irrigator = (Irrigator)Type.Irrigator.CreateBuilding(30, 30);
            irrigator.SetRotation(4); // 26 x 10 tiles of greenery, one humidity point each
            game.ExecuteCommand(new Command(irrigator, true));

            Assert.Equal(460f, climate.ClimateParameters[humidity]);
            Assert.Equal(46, climate.GetPlayerFacingValue(humidity));
            Assert.True(climate.ClimateBlackboard.GetValue("SpawnOverheadBirds"));
            Assert.Contains("SpawnOverheadBirds", climate.ClimateBlackboard.toPayOut);
        }

        static ClimateParameter Param(string name, int min, int max)
        {
            var p = ScriptableObject.CreateInstance<ClimateParameter>();
            p.name = name;
            p.minDisplayValue = min;
            p.maxDisplayValue = max;
            return p;
        }

        static MissionData Mission(ClimateParameter p, int start, ClimateThreshold.Symbol symbol, float threshold)
        {
            var data = ScriptableObject.CreateInstance<MissionData>();
            data.climateData = new ClimateData
            {
                parametersPresent = new[] { new ClimateParameterStartingState { parameter = p, startingVal = start } },
                climateConditions = new List<ClimateCondition>
                {
                    new ClimateCondition
                    {
                        keyWhenTrue = "Key", valueToSet = true,
                        requiredThresholds = new List<ClimateThreshold> { new ClimateThreshold { parameter = p, symbol = symbol, threshold = threshold } }
                    }
                }
            };
            return data;
        }

        [Theory]
        [InlineData(ClimateThreshold.Symbol.LessThan, -100f, false)] // -10 degrees is not below -10
        [InlineData(ClimateThreshold.Symbol.LessThan, -101f, true)]
        [InlineData(ClimateThreshold.Symbol.GreaterThan, 100f, false)] // 10 degrees is not above 10
        [InlineData(ClimateThreshold.Symbol.GreaterThan, 101f, true)]
        public void ThresholdsCompareStrictlyOnTheInternalScale(ClimateThreshold.Symbol symbol, float delta, bool set)
        {
            MapScene.Boot();
            var temperature = Param("Temperature", -50, 50);
            var threshold = symbol == ClimateThreshold.Symbol.LessThan ? -10f : 10f;
            var climate = new ClimateState(Mission(temperature, 0, symbol, threshold)); // 0 degrees = 500

            climate.ChangeClimateParameter(temperature, delta);

            Assert.Equal(set, climate.ClimateBlackboard.GetValue("Key"));
        }

        [Fact]
        public void ToxicityAndRadioactivityFollowTheMapEachFrame()
        {
            MapScene.Boot();
            var tiles = MapScene.Grid(Type.Greenery);
            for (int i = 0; i < 1024; i++) tiles[i / 64, i % 64].type = i % 2 == 0 ? Type.Wasteland : Type.DirtyOcean; // a quarter polluted
            for (int x = 0; x < 10; x++) tiles[x, 63].radioactivity = 2;
            var state = MapScene.NewState(tiles);
            var data = ScriptableObject.CreateInstance<MissionData>();
            data.climateData = new ClimateData
            {
                parametersPresent = new[]
                {
                    new ClimateParameterStartingState { parameter = ClimateParameter.Toxicity, startingVal = 90 },
                    new ClimateParameterStartingState { parameter = ClimateParameter.Radioactivity, startingVal = 0 }
                },
                climateConditions = new List<ClimateCondition>()
            };
            var climate = new ClimateState(data);

            climate.RefreshClimateParameters(state);

            Assert.Equal(250f, climate.ClimateParameters[ClimateParameter.Toxicity]);     // share of polluted tiles, out of 1000
            Assert.Equal(24f + 20 * 0.75f, climate.ClimateParameters[ClimateParameter.Radioactivity]); // background plus the map's rads
        }

        [Fact]
        public void ValuesStayWithin0And1000()
        {
            MapScene.Boot();
            var p = Param("Temperature", 0, 100);
            var climate = new ClimateState(Mission(p, 90, ClimateThreshold.Symbol.GreaterThan, 200));
            climate.ChangeClimateParameter(p, 5000);
            Assert.Equal(1000f, climate.ClimateParameters[p]);
            climate.ChangeClimateParameter(p, -5000);
            Assert.Equal(0f, climate.ClimateParameters[p]);
        }
    }
}
