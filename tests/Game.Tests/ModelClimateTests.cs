/*
 * Tests ClimateState built from a mission's configuration. Climate picks one parameter by name,
 * and Single requires exactly one match. Each test changes that parameter by a raw delta on the 0
 * to 1000 internal scale. It then reads either a blackboard key set by the mission's thresholds or
 * the stored value.
 */
using System.Linq;
using Data;
using Model;
using Model.State;
using Xunit;

namespace Game.Tests
{
    /// <summary>Climate parameters on their 0-1000 scale and the missions' thresholds that set blackboard keys.</summary>
    public class ModelClimateTests : EngineTest
    {
        static (ClimateState, ClimateParameter) Climate(Mission mission, string parameter)
        {
            var climate = new ClimateState(MissionConfig.Instance.GetDataForKey(mission));
            return (climate, climate.ClimateParameters.Keys.Single(p => p.name == parameter));
        }

        [Theory]
        [InlineData(Mission.TemperateRiver, "Humidity", 200f, "SpawnOverheadBirds", false)] // 20% + 20 (10 a point): 40% is not over 40%
        [InlineData(Mission.TemperateRiver, "Humidity", 201f, "SpawnOverheadBirds", true)]
        [InlineData(Mission.PolarVolcano, "Temperature", -100f, "IceForms", false)]         // 5 °C - 5 (20 a degree): 0 °C is not below 0 °C
        [InlineData(Mission.PolarVolcano, "Temperature", -101f, "IceForms", true)]
        public void ThresholdsCompareStrictlyOnTheInternalScale(Mission mission, string parameter, float delta, string key, bool set)
        {
            var (climate, p) = Climate(mission, parameter);

            // The delta is in internal units, not percent or degrees.
            climate.ChangeClimateParameter(p, delta);

            Assert.Equal(set, climate.ClimateBlackboard.GetValue(key));
        }

        [Fact]
        public void ValuesStayWithin0And1000()
        {
            var (climate, humidity) = Climate(Mission.TemperateRiver, "Humidity");
            Assert.Equal(200f, climate.ClimateParameters[humidity]); // the mission's 20%

            // From 200, +5000 stops at 1000. Then -5000 stops at 0 rather than going to -4000.
            climate.ChangeClimateParameter(humidity, 5000);
            Assert.Equal(1000f, climate.ClimateParameters[humidity]);
            climate.ChangeClimateParameter(humidity, -5000);
            Assert.Equal(0f, climate.ClimateParameters[humidity]);
        }

        [Fact]
        public void ClimateMapDataFromASaveWithoutIdealCoordsStillCopies()
        {
            // The JSON sets only the seed and the size, so every other field keeps its default.
            var data = UnityEngine.JsonUtility.FromJson<ClimateMapDataState>("{\"treeTilesSeed\":3,\"size\":64}");

            // The copy must still be made, and (1, 1) must not count as an ideal vegetation
            // coordinate.
            Assert.False(data.GetCopy().IsIdealVegetationCoord(new UnityEngine.Vector2Int(1, 1)));
        }
    }
}
