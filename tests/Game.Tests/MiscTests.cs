using Xunit;

namespace Game.Tests
{
    /// <summary>The map-image byte decoding of the map generators' image maps.</summary>
    public class MiscTests : EngineTest
    {
        [Theory]
        [InlineData(0, 0)]
        [InlineData(117, 2)]   // the ones digit is dropped
        [InlineData(120, 3)]
        [InlineData(205, -1)]  // 200s lower the ground
        [InlineData(229, -3)]
        public void AMapImageByteGivesAHeightByItsTens(int value, int height)
        {
            Assert.Equal(height, PngReaderTypeConfig.GetHeightFromByte(value));
        }
    }
}
