using System;
using System.Linq;
using Global;
using MapGeneration;
using MapGeneration.Generators;
using Model;
using Model.State;
using Xunit;
using Type = Model.Type;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    /// <summary>Generating a mission's map.</summary>
    public class MapGenerationTests : EngineTest
    {
        static string Fingerprint(MapState map) =>
            map.seed + ":" + string.Join(",", map.map.Select(t => (int)t.type * 100 + t.height));

        static MapState Start(int seed)
        {
            Random.InitState(seed);
            CampaignStateManager.Instance.StartMission(Mission.TemperateRiver);
            return CampaignStateManager.Instance.GameState.mapState;
        }

        [Fact]
        public void StartingAMissionGeneratesTheSameMapForTheSameSeedWithARiverbedFromTopToBottom()
        {
            MapScene.Boot();
            var first = Start(5);
            var again = Start(5);
            var other = Start(6);

            Assert.Equal(64, first.size);
            Assert.Equal(64 * 64, first.map.Length);
            Assert.Equal(Fingerprint(first), Fingerprint(again));
            Assert.NotEqual(Fingerprint(first), Fingerprint(other));
            Assert.Contains(Enumerable.Range(0, 64), x => first.GetTile(x, 63).type == Type.DryRiverbed);
            Assert.Contains(Enumerable.Range(0, 64), x => first.GetTile(x, 0).type == Type.DryRiverbed);
            Assert.All(first.map, t => Assert.Same(t, first.GetTile(t.x, t.z)));
        }

        [Fact]
        public void BeforeTheTutorialTheLowerLeftQuarterIsFlatWithoutRiverbeds()
        {
            MapScene.Boot().PlayerProfileState.hasPlayedTutorial = false;
            var map = Start(5);

            for (int x = 0; x < 32; x++)
                for (int z = 0; z < 32; z++)
                {
                    Assert.Equal(0, map.GetTile(x, z).height);
                    Assert.NotEqual(Type.DryRiverbed, map.GetTile(x, z).type);
                }
            Assert.Equal(Type.Rock, map.GetTile(16, 16).type);
        }

        [Theory]
        [InlineData(typeof(ArchipelagoGenerator))]
        [InlineData(typeof(CityGenerator))]
        [InlineData(typeof(LandCityGenerator))]
        [InlineData(typeof(ContinentalOutskirtGenerator))]
        [InlineData(typeof(HillAndDale))]
        [InlineData(typeof(FjordGenerator))]
        [InlineData(typeof(PolarVolcanoGenerator))]
        [InlineData(typeof(QuarryGenerator))]
        [InlineData(typeof(SubpolarRiverGenerator))]
        [InlineData(typeof(TemperateBayGenerator))]
        [InlineData(typeof(TropicalCalderaGenerator))]
        [InlineData(typeof(TropicalIslandGenerator))]
        public void EveryGeneratorMakesAFullMapThatDependsOnlyOnTheSeed(System.Type generatorType)
        {
            MapScene.Boot();
            var state = MapScene.NewState(MapScene.Grid(Type.Wasteland));
            MapState Make(int seed)
            {
                Random.InitState(seed);
                return ((IGenerator)Activator.CreateInstance(generatorType)).GenerateMap(state);
            }

            var first = Make(11);
            Assert.Equal(64 * 64, first.map.Length);
            Assert.All(first.map, t => Assert.NotNull(t));
            Assert.Equal(Fingerprint(first), Fingerprint(Make(11)));
        }
    }
}
