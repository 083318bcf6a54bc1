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
    /// <summary>An animal group's needs over its territory and the happiness they give, with the red fox's data (shelter in
    /// forest: poor below 0.3, ideal from 0.6; food on greenery: poor below 0.2, ideal from 0.5; each of its 40 tiles).</summary>
    public class AnimalGroupTests : EngineTest
    {
        readonly CampaignStateManager _campaign;
        readonly AnimalGroupData _fox = Resources.Load<AnimalGroupData>("Animals/Logic/RedFox");

        public AnimalGroupTests()
        {
            Host.Program.Run("--frames", "2", "--data", DataPath); // the boot scene
            _campaign = CampaignStateManager.Instance;
            _campaign.CreateAndAssignNewProfile("0");
            _campaign.GameState = new GameState(Mission.CoastalCity, null);
        }

        static HashSet<Tile> Territory(int forest, int greenery)
        {
            int x = 0;
            return new HashSet<Tile>(Enumerable.Repeat(Type.Forest, forest).Concat(Enumerable.Repeat(Type.Greenery, greenery))
                .Append(Type.Rock).Select(t => new Tile(t, x++, 0)));
        }

        [Theory]
        [InlineData(4, 12, State.Poor)]
        [InlineData(8, 6, State.Adequate)]
        [InlineData(16, 12, State.Ideal)]
        public void TheWorstNeedSetsTheHappinessBand(int forest, int greenery, State expected)
        {
            var values = new Dictionary<AnimalNeed, float>();

            float happiness = _fox.CalculateNeedsAndHappiness(Territory(forest, greenery), values, out var state);

            Assert.Equal(expected, state);
            Assert.Equal(expected, _fox.happiness.GetStateForValue(happiness));
            // A need's value is its share of the territory's limit through the need's curve.
            Assert.Equal(_fox.needs[0].evaluationCurve.Evaluate(forest / 40f), values[_fox.needs[0]], 4);
            Assert.Equal(_fox.needs[1].evaluationCurve.Evaluate(greenery / 40f), values[_fox.needs[1]], 4);
        }

        [Fact]
        public void AnEasierDifficultyLowersTheThresholds()
        {
            _campaign.PlayerProfileState.difficultyState.animalNeedsMultiplier = 50f;

            _fox.CalculateNeedsAndHappiness(Territory(4, 12), null, out var state);

            Assert.Equal(State.Adequate, state);
        }

        [Fact]
        public void AGroupSpawnsOnlyWhereEveryNeedIsAtLeastAdequate()
        {
            Assert.True(_fox.AreTerritoryBasedNeedsMetForSpawning(Territory(8, 6)));
            Assert.False(_fox.AreTerritoryBasedNeedsMetForSpawning(Territory(8, 2)));
        }
    }
}
