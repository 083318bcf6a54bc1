using Lib;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Seed coordinates: the random pair and the int seed made from it (WorldMapHostTests types a seed on the
    /// world map and gets the same map twice).</summary>
    public class MapSeedTests : EngineTest
    {
        [Fact]
        public void RandomCoordinatesStayInRangeWithThreeDecimals()
        {
            Random.InitState(3);
            for (int i = 0; i < 200; i++)
            {
                var c = SeedCoordinateGenerator.GetRandomCoords();
                Assert.InRange(c.x, 0f, 90f);
                Assert.InRange(c.y, 0f, 180f);
                Assert.Equal(c.x, Mathf.Round(c.x * 1000f) / 1000f);
                Assert.Equal(c.y, Mathf.Round(c.y * 1000f) / 1000f);
            }
        }

        [Theory]
        [InlineData(0f, 0f, 0)]
        [InlineData(45f, 90f, 1073649999)]
        [InlineData(90f, 180f, 2147399999)] // the largest pair still fits in an int
        public void CoordinatesPackIntoOneIntSeed(float x, float y, int seed)
        {
            Assert.Equal(seed, SeedCoordinateGenerator.CoordToInt(new Vector2(x, y)));
        }
    }
}
