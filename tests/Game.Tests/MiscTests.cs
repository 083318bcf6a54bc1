using System.Collections.Generic;
using External;
using Lib.View;
using Model;
using UnityEngine;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Achievements, the grass-length mask and the map-image byte decoding.</summary>
    public class MiscTests : EngineTest
    {
        /// <summary>A platform that records what the handler reports to it.</summary>
        class RecordingPlatform : IAchievementPlatform
        {
            public readonly List<Achievement> Completed = new List<Achievement>();
            public int Updates;
            public void Init() { }
            public void Update() => Updates++;
            public bool CompleteAchievement(Achievement achievement) { Completed.Add(achievement); return true; }
            public bool GetAchievementState(Achievement achievement) => Completed.Contains(achievement);
        }

        static (AchievementsHandler, RecordingPlatform) Achievements()
        {
            var platform = new RecordingPlatform();
            var handler = MapScene.Add<AchievementsHandler>(h => h.achievementPlatform = platform);
            Frames(1);
            return (handler, platform);
        }

        [Fact]
        public void OnMapLoadTheMissionsTheProfileHasFinishedAreReportedAgain()
        {
            var csm = MapScene.Boot();
            csm.PlayerProfileState.metaProgressState.completedMissions.Add(Mission.TemperateRiver);
            csm.PlayerProfileState.metaProgressState.completedMissions.Add(Mission.IslandCity);
            var (handler, platform) = Achievements();
            Assert.Equal(1, platform.Updates); // polled every frame once started

            handler.EvaluateConditionsOnMapLoad();

            Assert.Equal(new[] { Achievement.CompleteTemperateRiver, Achievement.CompleteCityBSide }, platform.Completed);
        }

        [Theory]
        [InlineData(Type.River, true)]
        [InlineData(Type.Lava, true)]
        [InlineData(Type.Greenery, false)]
        public void OnlyRiverOrLavaTurningToRockEarnsTheRockAchievement(Type oldType, bool earned)
        {
            var (handler, platform) = Achievements();

            handler.EvaluateTileTypeChangeCondition(Type.Rock, oldType);
            handler.EvaluateTileTypeChangeCondition(Type.Forest, oldType);

            Assert.Equal(earned ? new[] { Achievement.MinecraftRocks } : new Achievement[0], platform.Completed);
        }

        [Fact]
        public void TheGrassMaskIsAPerlinFieldOfFourPixelsATileAndATileWithNoGroundUnderItLosesItsGrass()
        {
            var material = new Material((Shader)null);
            var mask = MapScene.Add<GrassLengthMask>(g => MapScene.Set(g, "grassMaterial", material));
            var texture = BootWiring.Get<Texture2D>(mask, "grassMaskTexture");

            Assert.Equal(256, texture.width);
            float min = float.MaxValue, max = float.MinValue;
            foreach (var p in texture.GetPixels()) { min = Mathf.Min(min, p.r); max = Mathf.Max(max, p.r); }
            Assert.True(min >= 0.2f - 1e-3f && max > min); // (noise + 0.1) * 2: never shorter than 0.2, and varied

            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(3, 0, 5);
            mask.UpdateTextureWithMesh(ground); // no landscape below (nothing to hit)
            mask.ApplyLengthTexture();

            for (int x = 12; x < 16; x++)
                for (int z = 20; z < 24; z++)
                    Assert.Equal(0f, texture.GetPixel(x, z).r);
            Assert.NotEqual(0f, texture.GetPixel(11, 20).r);
            Assert.NotEqual(0f, texture.GetPixel(12, 24).r);
        }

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
