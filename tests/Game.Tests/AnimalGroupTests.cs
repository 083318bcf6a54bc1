using System.Collections.Generic;
using System.Linq;
using Data;
using Global;
using Model;
using Model.State;
using UnityEngine;
using Xunit;
using State = Data.AnimalNeed.State;

namespace Game.Tests
{
    /// <summary>An animal group's needs over its territory and the happiness they give (AnimalGroupData, AnimalNeed).</summary>
    public class AnimalGroupTests : EngineTest
    {
        readonly CampaignStateManager _campaign;

        public AnimalGroupTests()
        {
            BootWiring.BootObjects();
            _campaign = CampaignStateManager.Instance;
            _campaign.CreateAndAssignNewProfile("0");
            _campaign.GameState = new GameState(Mission.TemperateRiver, null);
        }

        /// <summary>Poor below 0.3 of the territory, adequate to 0.7, ideal above; the share is linear.</summary>
        static AnimalNeed Need(Type type, float spawningFactor = 1f) => new AnimalNeed
        {
            hasTileRequirements = true,
            tileTypes = new[] { type },
            spawningFactor = spawningFactor,
            evaluationCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)),
            thresholds = new[]
            {
                new AnimalNeed.Threshold { state = State.Poor, start = 0f, end = 0.3f },
                new AnimalNeed.Threshold { state = State.Adequate, start = 0.3f, end = 0.7f },
                new AnimalNeed.Threshold { state = State.Ideal, start = 0.7f, end = 1f },
            }
        };

        static AnimalGroupData Group(params AnimalNeed[] needs)
        {
            var group = ScriptableObject.CreateInstance<AnimalGroupData>();
            group.type = AnimalType.Deer;
            group.territory = new AnimalTerritoryData();
            BootWiring.Set(group.territory, "maxTiles", 10);
            group.happiness = new AnimalHappinessData { adequate = 0.3f, ideal = 0.75f };
            group.needs = needs;
            return group;
        }

        static HashSet<Tile> Territory(int greenery, int river)
        {
            int x = 0;
            return new HashSet<Tile>(Enumerable.Repeat(Type.Greenery, greenery).Concat(Enumerable.Repeat(Type.River, river))
                .Append(Type.Rock).Select(t => new Tile(t, x++, 0)));
        }

        [Theory]
        [InlineData(8, 2, State.Poor, 0.2409f)]
        [InlineData(5, 5, State.Adequate, 0.525f)]
        [InlineData(8, 8, State.Ideal, 1f)]
        public void TheWorstNeedSetsTheHappinessBand(int greenery, int river, State expected, float happiness)
        {
            var group = Group(Need(Type.Greenery), Need(Type.River));
            var values = new Dictionary<AnimalNeed, float>();

            float result = group.CalculateNeedsAndHappiness(Territory(greenery, river), values, out var state);

            Assert.Equal(expected, state);
            Assert.Equal(happiness, result, 3);
            Assert.Equal(greenery / 10f, values[group.needs[0]], 4);
            Assert.Equal(river / 10f, values[group.needs[1]], 4);
        }

        [Fact]
        public void AnEasierDifficultyLowersTheThresholds()
        {
            var group = Group(Need(Type.Greenery));
            _campaign.PlayerProfileState.difficultyState.animalNeedsMultiplier = 50f;

            group.CalculateNeedsAndHappiness(Territory(2, 0), null, out var state);

            Assert.Equal(State.Adequate, state);
        }

        [Fact]
        public void ForSpawningAPoorNeedCloseEnoughToAdequateCounts()
        {
            var river = Need(Type.River, spawningFactor: 0.5f);
            var group = Group(Need(Type.Greenery), river);
            var territory = Territory(5, 2);

            group.CalculateNeedsAndHappiness(territory, null, out var living);
            group.CalculateNeedsAndHappiness(territory, null, out var spawning, forSpawning: true);

            Assert.Equal(State.Poor, living);
            Assert.Equal(State.Adequate, spawning);
            Assert.True(group.AreTerritoryBasedNeedsMetForSpawning(territory));
            Assert.False(group.AreTerritoryBasedNeedsMetForSpawning(Territory(5, 1)));
        }

        [Fact]
        public void NeedsWithoutASpawningFactorAreIgnoredForSpawning()
        {
            var group = Group(Need(Type.River, spawningFactor: 0f));

            float happiness = group.CalculateNeedsAndHappiness(Territory(0, 0), null, out var state, forSpawning: true);

            Assert.Equal(State.Adequate, state);
            Assert.Equal(0.3f, happiness);
            Assert.True(group.AreTerritoryBasedNeedsMetForSpawning(Territory(0, 0)));
            group.CalculateNeedsAndHappiness(Territory(0, 0), null, out state);
            Assert.Equal(State.Poor, state);
        }

        /// <summary>A 5×5 map: greenery in columns 0–2 (one raised tile at (1,4)), river in column 3, greenery in column 4.
        /// The Main scene's controllers sit asleep, as the model reads the map through them.</summary>
        Tile[,] RiverMap()
        {
            var tiles = new Tile[5, 5];
            for (int x = 0; x < 5; x++)
                for (int z = 0; z < 5; z++)
                    tiles[x, z] = new Tile(x == 3 ? Type.River : Type.Greenery, x, z, x == 1 && z == 4 ? 1 : 0);
            _campaign.GameState.mapState = new MapState(tiles, Vector2.zero);
            foreach (var t in new[] { typeof(Controller.GameController), typeof(Controller.Map.MapController) })
            {
                var go = new GameObject(t.Name);
                go.SetActive(false);
                go.AddComponent(t);
            }
            return tiles;
        }

        static AnimalGroupData Walker()
        {
            var group = Group(Need(Type.Greenery));
            BootWiring.Set(group.territory, "expandThroughAdditions", new[] { Type.Greenery });
            BootWiring.Set(group.territory, "expandOntoAdditions", new[] { Type.River });
            return group;
        }

        [Fact]
        public void TheTerritorySpreadsThroughLevelGreeneryAndStopsOnTheRiver()
        {
            var tiles = RiverMap();

            var territory = Walker().DoFloodFill(tiles[0, 0]);

            Assert.Equal(19, territory.Count);
            Assert.Contains(tiles[3, 2], territory);
            Assert.DoesNotContain(tiles[1, 4], territory);
            Assert.DoesNotContain(tiles[4, 0], territory);
        }

        [Fact]
        public void TheLimitIsCheckedAfterAWholeRing()
        {
            var tiles = RiverMap();

            Assert.Equal(6, Walker().DoFloodFill(tiles[0, 0], limit: 4).Count);
        }
    }
}
