using Global;
using Model;
using Model.Abilities;
using Xunit;

namespace Game.Tests
{
    /// <summary>Building abilities: the factory pairs a power with its class and shipped data, whose cost follows the
    /// difficulty of the profile (made on the host's start).</summary>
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
    }
}
