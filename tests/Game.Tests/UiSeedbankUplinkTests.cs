using System.Collections.Generic;
using System.Linq;
using Config;
using Controller;
using Data;
using Global;
using Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.Effects;
using View.Handlers;
using View.UiHelpers.SeedbankSatellitePanel;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The seedbank uplink: a probe launched over a region's stored map collects the seeds of the biomes
    /// around the aimed tile into the profile and pays currency for them.</summary>
    public class UiSeedbankUplinkTests : ViewTest
    {
        readonly MissionData[] _configured;
        readonly Type[] _temperateTypes;

        public UiSeedbankUplinkTests()
        {
            _configured = MissionConfig.Instance.missionData; // after the base class has loaded the shared assets
            _temperateTypes = MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver).tier2Types;
        }

        public override void Dispose()
        {
            MissionConfig.Instance.missionData = _configured;
            MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver).tier2Types = _temperateTypes;
            s_Icons.SetValue(null, null);
            base.Dispose();
        }

        static readonly System.Reflection.FieldInfo s_Icons = typeof(Framework.ScriptableObjectSingleton<UiPrefabObjectsHolder>)
            .GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        /// <summary>The seedbank's four regions, each with the biomes it collects.</summary>
        static void Regions()
        {
            MissionConfig.Instance.GetDataForKey(Mission.TemperateRiver).tier2Types = new[] { Type.Forest, Type.Wetland };
            var others = new List<MissionData>();
            foreach (var (mission, type) in new[] { (Mission.TropicalIsland, Type.Beach), (Mission.PolarVolcano, Type.Tundra), (Mission.CoastalCity, Type.Greenery) })
            {
                var d = ScriptableObject.CreateInstance<MissionData>();
                d.mission = mission;
                d.tier2Types = new[] { type };
                others.Add(d);
            }
            MissionConfig.Instance.missionData = MissionConfig.Instance.missionData.Concat(others).ToArray();
        }

        /// <summary>A stored region map (the seedbank's fallback asset): soil, with a few biome tiles around the centre.</summary>
        static TextAsset Map(params (int x, int y, Type type)[] tiles)
        {
            int size = GameConstants.MapSize;
            var types = Enumerable.Repeat(Type.Soil, size * size).ToArray();
            foreach (var (x, y, type) in tiles) types[x * size + y] = type;
            var texture = new Texture2D(size, size, TextureFormat.R8, true, true);
            return new TextAsset(Texture2DWithTypeArray.ToStringAsset(new Texture2DWithTypeArray { Texture2D = texture, Types = types }));
        }

        static T Part<T>(Component parent, string name) where T : Component => MapScene.Child<T>(parent, name);

        static PhysicalScreen Screen(GameObject on)
        {
            var screen = on.AddComponent<PhysicalScreen>();
            MapScene.Set(screen, "screen", Part<Image>(screen, "Screen"));
            MapScene.Set(screen, "offscreen", Part<CanvasGroup>(screen, "Off"));
            return screen;
        }

        SeedbankSatelliteUplink Uplink()
        {
            Regions();
            var game = Live(MapScene.Grid(Type.Soil));
            BootWiring.Strings("Ui.Hello\tHello\n");
            MapScene.Add<ColorHandler>();
            s_Icons.SetValue(null, MapScene.Deserialized(ScriptableObject.CreateInstance<UiPrefabObjectsHolder>())); // no icons
            ResourceTornadoHandler.Instance.resourceOriginOnUi = new GameObject("CurrencyPoint", typeof(RectTransform)).transform; // on the UI
            UIHandler.Instance.undoButton = new GameObject("Undo").AddComponent<UiTweener>();
            var profile = CampaignStateManager.Instance.PlayerProfileState;
            profile.seedbankState.MissionsWithSatellites.Add(Mission.TemperateRiver);

            var goal = MapScene.Prefab<SeedbankBiomeGoalIcon>("Goal");
            foreach (var f in new[] { "fillImage", "fillBackgroundImage", "icon", "tickIcon" }) MapScene.Set(goal, f, Part<Image>(goal, f));
            var row = MapScene.Prefab<SeedbankRegionBiomesRow>("Row");
            Screen(row.gameObject);
            MapScene.Set(row, "biomeIconPrefab", goal);
            MapScene.Set(row, "biomeIconParent", row.transform);
            var probeRow = MapScene.Prefab<SeedbankProbeInfoRow>("ProbeRow");
            foreach (var f in new[] { "icon", "tick", "fillBar" }) MapScene.Set(probeRow, f, Part<Image>(probeRow, f));

            return MapScene.Add<SeedbankSatelliteUplink>(u =>
            {
                foreach (var f in new[] { "currentRegionText", "currentRegionTextCam", "probeInfoPanelHeading", "seedbankBiomePanelHeading", "mapOffText", "recallSatelliteLabel" })
                {
                    var text = Part<TextMeshProUGUI>(u, f);
                    text.font = Resources.Load<TMP_FontAsset>("Fonts/Placeholder-Medium");
                    MapScene.Set(u, f, text);
                }
                MapScene.Set(u, "biomeRowPrefab", row);
                MapScene.Set(u, "probeInfoRowPrefab", probeRow);
                MapScene.Set(u, "biomeGoalParent", new GameObject("Goals").transform);
                MapScene.Set(u, "probeInfoParent", new GameObject("Probes").transform);
                MapScene.Set(u, "regionIconsForSeedStore", Enumerable.Range(0, 4).Select(i => Part<Image>(u, "Region" + i)).ToList());
                MapScene.Set(u, "probeRadius", 2);
                var map = new GameObject("Map", typeof(RectTransform)).AddComponent<Image>();
                map.rectTransform.sizeDelta = new Vector2(512f, 512f);
                MapScene.Set(u, "mapImage", map);
                MapScene.Set(u, "mapScreen", Screen(Part<Image>(u, "MapScreen").gameObject));
                MapScene.Set(u, "scanScreen", Screen(Part<Image>(u, "ScanScreen").gameObject));
                MapScene.Set(u, "mainBody", new GameObject("Body"));
                MapScene.Set(u, "recallButtonCap", new GameObject("Cap"));
                MapScene.Set(u, "perspectiveCamera", Part<Camera>(u, "Camera"));
                MapScene.Set(u, "pingParticles", Part<ParticleSystem>(u, "Ping"));
                // Around the centre (32,32): three forest tiles, one forest ground (counts as forest), one wetland.
                MapScene.Set(u, "temperateFallback", Map((32, 32, Type.Forest), (32, 33, Type.Forest), (33, 32, Type.Forest),
                    (31, 32, Type.ForestGround), (32, 31, Type.Wetland), (40, 40, Type.Forest)));
                MapScene.Set(u, "tropicalFallback", Map());
                MapScene.Set(u, "polarFallback", Map());
            });
        }

        [Fact]
        public void AProbeCollectsTheBiomesInItsRadiusPaysTwiceTheSeedsAndSaves()
        {
            var uplink = Uplink();
            var seedbank = CampaignStateManager.Instance.PlayerProfileState.seedbankState;
            seedbank.AddSeedsForBiome(Type.Wetland, 100); // already full: collects no more
            var game = GameController.Instance;
            uplink.Init(); // as its Start does
            uplink.CycleMissionsForward(); // the one region with a satellite comes round again: its map is shown
            Frames(1);
            int currency = game.GameState.currency;

            uplink.PressLaunchProbe();
            uplink.PressLaunchProbe(); // the button rests for two seconds

            Assert.Equal(4, seedbank.GetCountForBiome(Type.Forest));
            Assert.Equal(100, seedbank.GetCountForBiome(Type.Wetland));
            Assert.Equal(currency + 8, game.GameState.currency);
            Assert.Equal(0, seedbank.GetCountForBiome(Type.Beach));

            Frames(3, 0.8f);
            uplink.PressLaunchProbe();
            Assert.Equal(8, seedbank.GetCountForBiome(Type.Forest));
            Assert.Equal(currency + 16, game.GameState.currency);

            Assert.True(CampaignStateManager.Instance.LoadAndAssignPlayerProfile("test"));
            Assert.Equal(8, CampaignStateManager.Instance.PlayerProfileState.seedbankState.GetCountForBiome(Type.Forest));
        }
    }
}
