using Global;
using Model;
using Model.Abilities;
using Model.Buildings;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Building abilities: the factory pairs a power with its class and shipped data, whose cost follows the
    /// difficulty of the profile (made on the host's start); and the bonus a building pays in its ideal climate.</summary>
    public class BuildingAbilityTests : EngineTest
    {
        [Theory]
        [InlineData(120f, false, 35)] // 30 * 1.2 = 36, rounded to a multiple of 5
        [InlineData(150f, true, 0)]   // zen mode
        public void AnAbilitysCostIsScaledByDifficultyInStepsOfFiveAndFreeInZenMode(float multiplier, bool zen, int cost)
        {
            Host.Program.Run("--frames", "2", "--data", DataPath);
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            var difficulty = CampaignStateManager.Instance.PlayerProfileState.difficultyState;
            difficulty.buildingCostMultiplier = multiplier;
            difficulty.enableZenMode = zen;

            var ability = Power.StartFire.CreateAbility(null);

            Assert.IsType<StartFire>(ability);
            Assert.Equal(Power.StartFire, ability.Data.abilityType);
            Assert.Equal(cost, ability.Data.Cost);
        }

        [Theory]
        [InlineData(Type.Turbine, 10)]      // 50 * 0.2
        [InlineData(Type.ToxinScrubber, 5)] // 20 * 0.2 = 4, to the nearest 5
        [InlineData(Type.Irrigator, 15)]    // 80 * 0.2 = 16, to the nearest 5
        public void TheIdealClimateBonusIsAFifthOfTheCostToTheNearestFive(Type type, int bonus)
        {
            Host.Program.Run("--frames", "2", "--data", DataPath);
            CampaignStateManager.Instance.CreateAndAssignNewProfile("0");
            CampaignStateManager.Instance.PlayerProfileState.difficultyState.buildingCostMultiplier = 100f;

            Assert.Equal(bonus, View.Handlers.ClimateEffectsAndThresholdsHandler.GetIdealBuildingValue(type.CreateBuilding(0, 0)));
        }
    }
}
