using BitCode.Profiles;
using Global;
using HorizonBasedAmbientOcclusion;
using RenmeVia.Profiles.Capabilities;
using RenmeVia.Profiles.ProfileImplementations;
using RenmeVia.Profiles.ProfileSelectors;
using RenmeVia.Profiles.QualityProfiles;
using RenmeVia.Profiles.StateProviders;
using RenmeVia.PlatformHandlers.Quality;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The camera's quality profiles: how far the camera may zoom out, and ambient occlusion dropped on weak
    /// devices, chosen from the device's capabilities by DataProfileSelector components on the camera.</summary>
    public class WorldCameraProfileTests : EngineTest
    {
        static CpuMatchingRule LowCpu()
        {
            var rule = ScriptableObject.CreateInstance<CpuMatchingRule>();
            rule.level = DeviceCpu.Low;
            return rule;
        }

        static CameraMaxZoomProfile Zoom(int max)
        {
            var p = ScriptableObject.CreateInstance<CameraMaxZoomProfile>();
            p.maxZoom = max;
            return p;
        }

        static CameraRulesProfile Occlusion(bool on)
        {
            var p = ScriptableObject.CreateInstance<CameraRulesProfile>();
            p.HBAOEnabled = on;
            return p;
        }

        [Fact]
        public void AWeakDeviceZoomsOutLessAndLosesAmbientOcclusionForGood()
        {
            var provider = ScriptableObject.CreateInstance<DefaultStateProvider>();
            var defaults = ScriptableObject.CreateInstance<PlatformCapabilities>();
            defaults.platforms.Add(Application.platform);
            var cpu = ScriptableObject.CreateInstance<CpuDefaultLevel>();
            cpu.level = DeviceCpu.Low;
            defaults.levels.Add(cpu);
            provider.platformDefaults.Add(defaults);
            var gm = BootWiring.Spawn<GameManager>("GameManager", g => BootWiring.Set(g, "stateProvider", provider));

            var camera = new GameObject("Main Camera");
            camera.SetActive(false);
            camera.AddComponent<Camera>();
            var controller = MapScene.Deserialized(camera.AddComponent<CameraController>());
            controller.maxOrthoSize = 50f;
            camera.AddComponent<HBAO>();
            var zoom = camera.AddComponent<CameraMaxZoomProfileSelector>();
            zoom.stateProvider = provider;
            var weakZoom = new CameraMaxZoomRules { profile = Zoom(20) };
            weakZoom.rules.Add(LowCpu());
            zoom.selector.rulesContainer.profileRules.Add(weakZoom);
            zoom.selector.rulesContainer.profileRules.Add(new CameraMaxZoomRules { profile = Zoom(35) });
            var rules = camera.AddComponent<CameraProfileSelector>();
            rules.stateProvider = provider;
            var weakCamera = new CameraRules { profile = Occlusion(false) };
            weakCamera.rules.Add(LowCpu());
            rules.selector.rulesContainer.profileRules.Add(weakCamera);
            rules.selector.rulesContainer.profileRules.Add(new CameraRules { profile = Occlusion(true) });
            camera.SetActive(true);
            Assert.Equal(20f, controller.maxOrthoSize);
            Frames(1); // a destroyed component goes at the end of the frame
            Assert.Null(camera.GetComponent<HBAO>());

            gm.SetCapabilities(new DeviceCapability { Cpu = DeviceCpu.High, Ram = DeviceRam.GB_6 });

            Assert.Equal(35f, controller.maxOrthoSize);
            Assert.Null(camera.GetComponent<HBAO>()); // the profile may keep it, but never adds it back
        }
    }
}
