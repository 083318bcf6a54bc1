/*
 * Checks Texture2DWithTypeArray, which pairs an R8 texture with one tile type per pixel. A 4×4
 * snapshot is built with MapSize set to 4, written with ToStringAsset and read back with
 * FromStringAsset. The tests compare size, format, pixels, types and sprite, and check GetTypeAt
 * both on and off the map. Dispose restores MapSize, because the tests change that shared static.
 */
using System.Linq;
using Config;
using Model;
using UnityEngine;
using View.Effects;
using Xunit;

namespace Game.Tests
{
    /// <summary>The seedbank's map snapshot (a greyscale picture and the tile types) kept as a string asset.</summary>
    public class WorldSnapshotTests : EngineTest
    {
        /// <summary>
        /// MapSize as it was before the test changed it, kept so that Dispose can put it back.
        /// </summary>
        readonly int _mapSize = GameConstants.MapSize;

        public override void Dispose()
        {
            GameConstants.MapSize = _mapSize;
            base.Dispose();
        }

        static Texture2DWithTypeArray Snapshot()
        {
            // Set to match the 4×4 texture below.
            GameConstants.MapSize = 4;
            var texture = new Texture2D(4, 4, TextureFormat.R8, true, true);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    texture.SetPixel(x, y, new Color((x * 4 + y) / 20f, 0, 0));
            texture.Apply();
            return new Texture2DWithTypeArray
            {
                Texture2D = texture,
                Types = Enumerable.Range(0, 16).Select(i => i % 3 == 0 ? Type.Greenery : Type.River).ToArray()
            };
        }

        [Fact]
        public void ASnapshotSurvivesTheStringAssetRoundTrip()
        {
            var snapshot = Snapshot();

            string asset = Texture2DWithTypeArray.ToStringAsset(snapshot);
            var back = Texture2DWithTypeArray.FromStringAsset(asset);

            Assert.Equal(snapshot.Types, back.Types);
            Assert.Equal(4, back.Texture2D.width);
            Assert.Equal(TextureFormat.R8, back.Texture2D.format);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    Assert.Equal(snapshot.Texture2D.GetPixel(x, y).r, back.Texture2D.GetPixel(x, y).r, 2);
            Assert.NotNull(back.Sprite);
            Assert.Equal(Type.Greenery, back.GetTypeAt(new Vector2Int(0, 3)));
            Assert.Equal(Type.River, back.GetTypeAt(new Vector2Int(1, 0)));
        }

        [Theory]
        [InlineData(-1, 0)]
        [InlineData(0, 4)]
        [InlineData(4, 0)]
        public void TypesOffTheMapAreNone(int x, int y)
        {
            // Each case has exactly one coordinate outside 0–3: x = -1, y = 4 or x = 4.
            Assert.Equal(Type.None, Snapshot().GetTypeAt(new Vector2Int(x, y)));
        }
    }
}
