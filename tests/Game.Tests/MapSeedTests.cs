using Global;
using Lib;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using WorldMap;
using Xunit;

namespace Game.Tests
{
    /// <summary>Seed coordinates: the random pair, the int seed made from it, and a seed typed on the world map.</summary>
    public class MapSeedTests : EngineTest
    {
        static CustomSeedInput SeedPanel(out TMP_InputField x, out TMP_InputField z)
        {
            TMP_InputField xi = null, zi = null;
            var panel = MapScene.Add<CustomSeedInput>(c =>
            {
                GameObject Child(string name) { var g = new GameObject(name); g.transform.SetParent(c.transform); return g; }
                MapScene.Set(c, "inputBlocker", Child("Blocker").AddComponent<Image>());
                MapScene.Set(c, "uiTweener", c.gameObject.AddComponent<UiTweener>());
                MapScene.Set(c, "xInput", xi = Child("X").AddComponent<TMP_InputField>());
                MapScene.Set(c, "yInput", zi = Child("Y").AddComponent<TMP_InputField>());
                MapScene.Set(c, "xPlaceholder", Child("XPlaceholder"));
                MapScene.Set(c, "yPlaceholder", Child("YPlaceholder"));
                MapScene.Set(c, "errorText", Child("Error"));
            });
            x = xi;
            z = zi;
            return panel;
        }

        [Fact]
        public void ATypedSeedGivesTheSameMapWhateverTheRandomState()
        {
            MapScene.Boot();
            var panel = SeedPanel(out var x, out var z);
            try
            {
                x.text = "12.5";
                z.text = "140.25";
                panel.Confirm();

                Random.InitState(1);
                CampaignStateManager.Instance.StartMission(Mission.TemperateRiver);
                var first = CampaignStateManager.Instance.GameState.mapState;
                Random.InitState(2);
                CampaignStateManager.Instance.StartMission(Mission.TemperateRiver);
                var second = CampaignStateManager.Instance.GameState.mapState;

                Assert.Equal(new Vector2(12.5f, 140.25f), first.seed);
                Assert.Equal(first.seed, second.seed);
                for (int i = 0; i < first.map.Length; i++)
                    Assert.Equal((first.map[i].type, first.map[i].height), (second.map[i].type, second.map[i].height));
            }
            finally
            {
                SeedPanel(out _, out _); // waking a panel clears the static seed for the next test
            }
            Assert.False(CustomSeedInput.HasCustomSeed);
        }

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
