// The Main scene's other parts: the climate panel and its payouts, weather, earthquake, rising lake, camera shake, map
// capture, the timelapse, the ending, ambience and the cheats; and what the map's own prefabs carry for their code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controller;
using Lib.Debug;
using Model;
using SoundManager;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils.Timelapse;
using Utils.UiAnimation;
using View.Audio;
using View.Effects;
using View.Handlers;
using View.Tiles;
using View.UiHelpers.Climate;
using View.UiHelpers.Panels;
using static Host.Scenes;
using Object = UnityEngine.Object;

namespace Host
{
    static class MissionParts
    {
        public static void Build()
        {
            var canvas = UIHandler.Instance.uiCanvas.transform;
            Climate(canvas);
            Weather();
            Root<EarthquakeHandler>("EarthquakeHandler");
            var lake = Root<RisingLakeHandler>("RisingLakeHandler");
            lake.lakePrefab = PrefabObject("Lake");
            lake.lakePrefab.AddComponent<MeshFilter>();
            lake.lakePrefab.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            Deserialized(Camera.main.gameObject.AddComponent<CameraShake>());
            BlankMaterials(Root<MapCapture>("MapCapture"));
            Root<Timelapser>("Timelapser");
            var timelapse = Ui<TimelapseInterface>(canvas, "Timelapse");
            var replay = timelapse.gameObject.AddComponent<UiTweener>();
            replay.startsHidden = true; // shown by the ending's recap
            Set(timelapse, "uiTweener", replay);
            Fill(timelapse);
            Ending();
            Ambience();
            var pinger = Root<View.Audio.ScorePinger>("ScorePinger"); // the currency's ping as the leaves arrive
            pinger.gameObject.AddComponent<AudioSource>();
            pinger.clips = new[] { new AudioClip { name = "Ping", length = 0.2f } };
            // The airship's view (the tier-3 building that ends the mission): its cable draws a line.
            var airship = Framework.ScriptableObjectSingleton<Data.PrefabHolder>.Instance.GetBuildingPrefabFromType(Model.Type.Airship).GetComponentInChildren<View.Buildings.Tier3.Airship>(true);
            ((Component)Get(airship, "cableClaw")).gameObject.AddComponent<LineRenderer>();
            // The launch button the tier-3 dial (or the city's) shows once the mission's goals are met.
            foreach (var dial in new[] { "tier3ProgressUI", "tier3ProgressUICity" })
                UnityEventTools.AddPersistentListener(((Button)Get(Get(UIHandler.Instance, dial), "launchButton")).onClick, ProgressionInterfaceHandler.Instance.PressLaunchButton);
            DebugMenu(UIHandler.Instance.debugMenuPanel.transform);
            Root<DebugUtils>("DebugUtils");
            var drones = Root<DroneController>("DroneController"); // the flock a rocket stage sends out
            Set(drones, "_spawnPoints", new[] { ChildObject(drones, "SpawnPoint").transform });
            Set(drones, "_dronePrefab", Fill(Prefab<Drone>("Drone")));
            Root<QFSW.QC.QuantumConsole>("Quantum Console");
            MapPrefabs();
            foreach (var script in Object.FindObjectsOfType<MonoBehaviour>(true).Concat(Prefabs().GetComponentsInChildren<MonoBehaviour>(true))) SilentBanks(script);
        }

        /// <summary>The payouts, the meters (one panel a parameter) and the goal list (one item a shown condition).</summary>
        static void Climate(Transform canvas)
        {
            Root<ClimateEffectsAndThresholdsHandler>("ClimateEffectsAndThresholds");

            var item = Ui<ClimateAccordionItem>(Prefabs(), "ClimateAccordionItem");
            item.rectTransform = (RectTransform)item.transform;
            Fill(item);
            var accordion = Ui<ClimateAccordion>(canvas, "ClimateAccordion");
            var list = Ui<LayoutElement>(accordion.transform, "List");
            var items = Rect(list.transform, "Items");
            var scroll = Ui<LayoutElement>(accordion.transform, "Scroll");
            var content = Rect(Rect(scroll.transform, "Viewport"), "Content");
            Set(accordion, "listMasker", list);
            Set(accordion, "itemHolder", items);
            Set(accordion, "itemPrefab", item);
            Set(accordion, "scrollViewLayoutElement", scroll);
            Set(accordion, "scrollRect", scroll.gameObject.AddComponent<ScrollRect>());
            Set(accordion, "scrollContentRectTransform", content);
            Fill(accordion);

            var panel = Ui<ClimateParameterPanel>(Prefabs(), "ClimateParameterPanel");
            panel.gameObject.AddComponent<UiTweener>();
            var line = panel.thresholdLinePrefab = Ui<ClimateThresholdLine>(Prefabs(), "ClimateThresholdLine");
            line.gameObject.AddComponent<Image>();
            line.PipIcon = Ui<Image>(line.transform, "Pip");
            var debug = panel.debug = Rect(panel.transform, "Debug"); // the arrows the climate-debug cheat shows, side by side
            debug.gameObject.AddComponent<HorizontalLayoutGroup>();
            UnityEventTools.AddPersistentListener(Ui<Button>(debug, "Up").onClick, panel.PressDebugUpArrow);
            UnityEventTools.AddPersistentListener(Ui<Button>(debug, "Down").onClick, panel.PressDebugDownArrow);
            Fill(panel);
            var climate = Place(Ui<ClimateInterfaceHandler>(canvas, "ClimateInterface"), 0f, 0.5f, 150f, 0f); // at the left, the meters one above the other
            Set(climate, "climateTypePanel", panel);
            Set(climate, "climateConditionItem", item);
            Set(climate, "impactIndicatorIcon", Fill(Ui<ClimateImpactIndicatorIcon>(Prefabs(), "ClimateImpactIndicatorIcon")));
            Set(climate, "effectivenessIndicatorText", Fill(Ui<ClimateEffectivenessIndicatorText>(Prefabs(), "ClimateEffectivenessIndicatorText")));
            climate.climatePanelParent = Ui<VerticalLayoutGroup>(UIHandler.Instance.climatePanel, "Meters").transform;
            climate.thresholdPanelParent = items;
            climate.thresholdPanelParentMobile = content;
            var growing = Rect(climate.transform, "GrowingConditions");
            Ui<UiTweener>(growing, "Panel");
            Text(growing.GetChild(0).GetComponent<UiTweener>(), "Text");
            Set(climate, "growingConditionsPanel", growing);
            var pip = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            Set(climate, "climateThresholdPips", new List<Sprite> { pip, pip, pip });
            Fill(climate);
        }

        /// <summary>Rain or snow: the camera's post effect and its rain-and-lightning child, the two volumes.</summary>
        static void Weather()
        {
            var camera = Camera.main;
            Deserialized(camera.gameObject.AddComponent<WeatherPostEffect>());
            var rain = Child<RainAndLightning>(camera, "RainAndLightning");
            var flash = Ui<LightningFlash>(rain.transform, "Lightning");
            flash.gameObject.AddComponent<Image>();
            Set(flash, "flashBrightness", new Framework.FloatRange(0.5f, 1f));
            Set(rain, "lightning", flash);
            Fill(rain);
            var weather = BlankMaterials(Root<WeatherHandler>("WeatherHandler"));
            weather.CloudStrengthRainy = 0.4f;
            Fill(weather);
        }

        /// <summary>The ending canvas (shown by FadeInEndingCanvas), its continue and recap buttons and the video player.</summary>
        static void Ending()
        {
            var ending = Root<EndingScreenHandler>("EndingScreen");
            var group = Child<CanvasGroup>(ending, "EndingCanvas");
            ScreenCanvas(group, 5); // over the HUD and the menus
            ending.fullCanvasGroup = group;
            var buttons = Place(Child<CanvasGroup>(group, "Buttons"), 0.5f, 0f, 0f, 150f);
            buttons.gameObject.AddComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter;
            var next = Child<Button>(buttons, "continueButton");
            UnityEventTools.AddPersistentListener(next.onClick, ending.PressContinueButton);
            UnityEventTools.AddPersistentListener(Child<Button>(buttons, "recapButton").onClick, ending.PressRecapButton);
            Set(ending, "buttonsGroup", buttons);
            Set(ending, "continueButton", next);
            Set(ending, "endingVideo", new VideoClip { name = "Ending", length = 30 }); // the film's length: a placeholder
            Fill(ending);
            buttons.gameObject.SetActive(false);
            group.gameObject.SetActive(false);
        }

        /// <summary>The debug menu (the settings' debug button opens it): the console and recycling ticks and its actions.</summary>
        static void DebugMenu(Transform panel)
        {
            panel.gameObject.AddComponent<VerticalLayoutGroup>().childAlignment = TextAnchor.MiddleCenter; // its buttons in a column
            var menu = Deserialized(panel.gameObject.AddComponent<AccessibilityMenuHandler>());
            foreach (var (name, press) in new (string, UnityEngine.Events.UnityAction)[] { ("ConsoleToggle", menu.ToggleDevConsole),
                         ("SiloChainingToggle", menu.ToggleSiloChaining), ("MonorailSiloToggle", menu.ToggleSiloMonorailRecycling),
                         ("RecycleAllButton", menu.RecycleAllBuildings), ("EndLevelButton", menu.EndLevel), ("GiveCurrencyButton", menu.GiveCurrency),
                         ("UnlockAllButton", menu.UnlockAllBuildings), ("BackButton", menu.PressBackButton) })
                UnityEventTools.AddPersistentListener(Ui<Button>(panel, name).onClick, press);
            Set(menu, "consoleEnabledTick", Ui<Image>(panel.Find("ConsoleToggle"), "Tick").gameObject);
            Set(menu, "siloChainingTick", Ui<Image>(panel.Find("SiloChainingToggle"), "Tick").gameObject);
            Set(menu, "monorailSiloTick", Ui<Image>(panel.Find("MonorailSiloToggle"), "Tick").gameObject);
        }

        /// <summary>One looping ambience a kind of ground, each heard in the regions that have it.</summary>
        static void Ambience()
        {
            var manager = Root<AmbienceManager>("AmbienceManager");
            var all = new[] { Region.Temperate, Region.Tropical, Region.Polar, Region.City, Region.Arid };
            (Model.Type type, Region[] regions)[] kinds =
            {
                (Model.Type.Wasteland, all), (Model.Type.Greenery, all), (Model.Type.River, all),
                (Model.Type.Ocean, new[] { Region.Tropical, Region.Polar, Region.City }), (Model.Type.Snow, new[] { Region.Polar }),
            };
            manager.ambiences = Array.ConvertAll(kinds, kind =>
            {
                var source = Child<AudioSource>(manager, kind.type.ToString());
                source.clip = new AudioClip { name = kind.type.ToString(), length = 30f };
                source.loop = true;
                source.volume = 0f;
                source.Play();
                return new Ambience { audioSource = source, primaryTileType = kind.type, additionalTileTypes = new Model.Type[0], regions = kind.regions };
            });
        }

        /// <summary>What the map's prefabs carry for their code: the leaves' spinning part and leaf shapes, the tiles' fire,
        /// the water cube's mesh (the morpher moves its vertices up to index 16).</summary>
        static void MapPrefabs()
        {
            var tornado = Object.FindObjectOfType<ResourceTornadoHandler>();
            foreach (var f in new[] { "leafUp", "leafDown", "leafRecycle" })
            {
                var leaf = (RotatingFlyingObject)Get(tornado, f);
                var spin = ChildObject(leaf, "Rotatable").transform;
                Set(leaf, "rotatableObject", spin);
                var shape = ChildObject(spin, "Leaf");
                shape.AddComponent<MeshRenderer>();
                shape.SetActive(false);
                Set(leaf, "_potentialLeaves", new[] { shape });
                Set(leaf, "_possibleColours", new[] { Color.green });
            }
            var tile = (Component)Get(Controller.Map.MapController.Instance, "gameplayTilePrefab");
            Set(tile.GetComponent<Burnable>(), "fireEffect", Child<ParticleSystem>(Prefabs(), "Fire"));
            var morpher = Framework.ScriptableObjectSingleton<Data.PrefabHolder>.Instance.waterCubeMorpherPrefab;
            ((MeshFilter)Get(morpher, "waterCube")).sharedMesh = new Mesh { name = "WaterCube", vertices = new Vector3[24] };
        }

        /// <summary>A silent bank in each empty sound-bank field of a game script (the scene's own banks are art).</summary>
        static void SilentBanks(MonoBehaviour script)
        {
            if (script.GetType().Assembly != typeof(GameController).Assembly) return;
            for (var t = script.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(EffectSoundBank) && f.GetValue(script) == null)
                    {
                        var bank = ScriptableObject.CreateInstance<EffectSoundBank>();
                        bank.name = f.Name;
                        f.SetValue(script, bank);
                    }
        }

        static RectTransform Rect(Transform parent, string name) => Ui<RectTransform>(parent, name);
    }
}
