using BitCode.Profiles;
using Global;
using RenmeVia.PlatformHandlers.Quality;
using RenmeVia.Profiles.Capabilities;
using RenmeVia.Profiles.ProfileImplementations;
using RenmeVia.Profiles.ProfileSelectors;
using RenmeVia.Profiles.QualityProfiles;
using RenmeVia.Profiles.StateProviders;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Quality profiles: GameManager's capability state, the DefaultStateProvider and a DataProfileSelector.</summary>
    public class ProfileQualityTests : EngineTest
    {
        readonly ShadowQuality _shadows = QualitySettings.shadows;
        readonly int _mipLimit = QualitySettings.globalTextureMipmapLimit;

        public override void Dispose()
        {
            QualitySettings.shadows = _shadows;
            QualitySettings.globalTextureMipmapLimit = _mipLimit;
            base.Dispose();
        }

        static QualitySettingsProfile Profile(ShadowQuality shadows, int mipLimit)
        {
            var p = ScriptableObject.CreateInstance<QualitySettingsProfile>();
            p.ShadowQuality = shadows;
            p.MasterTextureLimit = mipLimit;
            return p;
        }

        static DefaultStateProvider Provider(DeviceCpu? platformDefault)
        {
            var provider = ScriptableObject.CreateInstance<DefaultStateProvider>();
            if (platformDefault.HasValue)
            {
                var defaults = ScriptableObject.CreateInstance<PlatformCapabilities>();
                defaults.platforms.Add(Application.platform);
                var cpu = ScriptableObject.CreateInstance<CpuDefaultLevel>();
                cpu.level = platformDefault.Value;
                defaults.levels.Add(cpu);
                provider.platformDefaults.Add(defaults);
            }
            return provider;
        }

        static GameManager Manager(DefaultStateProvider provider) =>
            BootWiring.Spawn<GameManager>("GameManager", g => BootWiring.Set(g, "stateProvider", provider));

        /// <summary>A selector that gives low-CPU devices a cheap profile and every other device the full one.</summary>
        static void Selector(DefaultStateProvider provider)
        {
            var lowCpu = ScriptableObject.CreateInstance<CpuMatchingRule>();
            lowCpu.level = DeviceCpu.Low;
            BootWiring.Spawn<QualityProfileDataSelector>("Quality", s =>
            {
                s.stateProvider = provider;
                var rules = s.selector.rulesContainer.profileRules;
                var cheap = new QualityRules { profile = Profile(ShadowQuality.Disable, 2) };
                cheap.rules.Add(lowCpu);
                rules.Add(cheap);
                rules.Add(new QualityRules { profile = Profile(ShadowQuality.All, 0) });
            });
        }

        [Fact]
        public void TheProfileFollowsTheDeviceCapabilities()
        {
            var provider = Provider(DeviceCpu.Low);
            var gm = Manager(provider);
            Selector(provider);

            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
            Assert.Equal(2, QualitySettings.globalTextureMipmapLimit);

            gm.SetCapabilities(new DeviceCapability { Cpu = DeviceCpu.High, Ram = DeviceRam.GB_6 });

            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(0, QualitySettings.globalTextureMipmapLimit);
            Assert.Equal(DeviceRam.GB_6, gm.State.DeviceRam.Level);
        }

        [Fact]
        public void WithoutDefaultsForThePlatformTheDeviceCountsAsHighEnd()
        {
            var provider = Provider(null);
            var gm = Manager(provider);
            Selector(provider);

            Assert.Equal(DeviceCpu.High, gm.State.DeviceCpu.Level);
            Assert.Equal(DeviceQuality.High, gm.GetQualityProfile());
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
        }
    }
}
