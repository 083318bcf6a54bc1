/*
 * Checks that ChooseBag never picks an element whose weight is zero, however many draws are made.
 */
using System;
using Utils;
using Xunit;

namespace Game.Tests
{
    /// <summary>The weighted bag the generators and spawners choose from.</summary>
    public class ChooseBagTests : EngineTest
    {
        [Fact]
        public void ChoosesOnlyElementsWithAChance()
        {
            // Seeding Random with 1 makes the 50 draws the same on every run.
            var bag = new ChooseBag<string>(new Random(1),
                new ChooseBag<string>.BagElement(0f, "never"),
                new ChooseBag<string>.BagElement(2f, "always"));
            for (int i = 0; i < 50; i++)
            {
                Assert.Equal("always", bag.Choose());
            }
        }
    }
}
