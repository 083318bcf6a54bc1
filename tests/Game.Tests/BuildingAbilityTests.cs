using Global;
using Model;
using Model.Abilities;
using Xunit;

namespace Game.Tests
{
    /// <summary>Building abilities: the factory pairs a power with its class and data, whose cost follows the difficulty.</summary>
    public class BuildingAbilityTests : EngineTest
    {
        [Theory]
        [InlineData(100f, false, 30)]
        [InlineData(120f, false, 35)] // 36 rounded to a multiple of 5
        [InlineData(150f, false, 45)]
        [InlineData(150f, true, 0)]   // zen mode
        public void AnAbilitysCostIsScaledByDifficultyInStepsOfFiveAndFreeInZenMode(float multiplier, bool zen, int cost)
        {
            MapScene.Boot();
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
