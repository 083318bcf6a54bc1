// The Main scene's other parts: the climate panel and its payouts, weather, earthquake, rising lake, camera shake, map
// capture, the timelapse, the ending, ambience and the cheats; and what the map's own prefabs carry for their code.
using System;
using System.Collections.Generic;
using System.Reflection;
using Controller;
using Lib.Debug;
using Model;
using SoundManager;
using TMPro;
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
        static Transform s_Prefabs;

        public static void Build()
        {
            s_Prefabs = PrefabObject("Mission").transform;
            var canvas = Root<Canvas>("MissionCanvas").transform;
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
            Set(timelapse, "uiTweener", timelapse.gameObject.AddComponent<UiTweener>());
            Fill(timelapse);
            Ending();
            Ambience();
            Root<DebugUtils>("DebugUtils");
            Root<QFSW.QC.QuantumConsole>("Quantum Console");
            MapPrefabs();
            foreach (var script in Object.FindObjectsOfType<MonoBehaviour>(true)) SilentBanks(script);
        }

        /// <summary>The payouts, the meters (one panel a parameter) and the goal list (one item a shown condition).</summary>
        static void Climate(Transform canvas)
        {
            Root<ClimateEffectsAndThresholdsHandler>("ClimateEffectsAndThresholds");

            var item = Ui<ClimateAccordionItem>(s_Prefabs, "ClimateAccordionItem");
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

            var panel = Ui<ClimateParameterPanel>(s_Prefabs, "ClimateParameterPanel");
            panel.gameObject.AddComponent<UiTweener>();
            var line = panel.thresholdLinePrefab = Ui<ClimateThresholdLine>(s_Prefabs, "ClimateThresholdLine");
            line.gameObject.AddComponent<Image>();
            line.PipIcon = Ui<Image>(line.transform, "Pip");
            Fill(panel);
            var climate = Ui<ClimateInterfaceHandler>(canvas, "ClimateInterface");
            Set(climate, "climateTypePanel", panel);
            Set(climate, "climateConditionItem", item);
            climate.climatePanelParent = Rect(climate.transform, "Meters");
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
            group.gameObject.AddComponent<Canvas>();
            ending.fullCanvasGroup = group;
            var buttons = Child<CanvasGroup>(group, "Buttons");
            var next = Child<Button>(buttons, "continueButton");
            next.onClick.AddListener(ending.PressContinueButton);
            Child<Button>(buttons, "recapButton").onClick.AddListener(ending.PressRecapButton);
            Set(ending, "buttonsGroup", buttons);
            Set(ending, "continueButton", next);
            Set(ending, "endingVideo", new VideoClip());
            Fill(ending);
            buttons.gameObject.SetActive(false);
            group.gameObject.SetActive(false);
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
                var leaf = (RotatingFlyingObject)typeof(ResourceTornadoHandler).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(tornado);
                var spin = ChildObject(leaf, "Rotatable").transform;
                Set(leaf, "rotatableObject", spin);
                var shape = ChildObject(spin, "Leaf");
                shape.AddComponent<MeshRenderer>();
                shape.SetActive(false);
                Set(leaf, "_potentialLeaves", new[] { shape });
                Set(leaf, "_possibleColours", new[] { Color.green });
            }
            foreach (var burnable in Object.FindObjectsOfType<Burnable>(true))
                Set(burnable, "fireEffect", Child<ParticleSystem>(s_Prefabs, "Fire"));
            foreach (var morpher in Object.FindObjectsOfType<WaterCubeMorpher>(true))
                ((MeshFilter)typeof(WaterCubeMorpher).GetField("waterCube", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(morpher))
                    .sharedMesh = new Mesh { name = "WaterCube", vertices = new Vector3[24] };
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

        static T Ui<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return Deserialized(go.GetComponent<T>() ?? go.AddComponent<T>());
        }

        static RectTransform Rect(Transform parent, string name) => Ui<RectTransform>(parent, name);

        // TEMP: a copy of the hud helper's Scenes.Fill until it is on main.
        public static T Fill<T>(T root, int depth = 3) where T : Component
        {
            foreach (var script in root.GetComponentsInChildren<MonoBehaviour>(true))
                if (script.GetType().Assembly == typeof(GameController).Assembly) FillFields(script, depth);
            return root;
        }

        static void FillFields(MonoBehaviour target, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || (UnityEngine.Object)f.GetValue(target) != null) continue;
                    var value = Blank(target, f.FieldType, f.Name, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static UnityEngine.Object Blank(Component owner, System.Type type, string name, int depth)
        {
            if (type == typeof(Material)) return new Material((Shader)null) { name = name };
            if (type == typeof(Mesh)) return new Mesh();
            bool isObject = type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform);
            if (!isObject && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)) return null;
            if (type == typeof(Camera)) return Camera.main;
            if (type == typeof(Canvas) && owner.GetComponentInParent<Canvas>() is { } canvas) return canvas;
            if (type == typeof(UnityEngine.EventSystems.EventSystem) || type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy) != null)
                return UnityEngine.Object.FindObjectOfType(type, true);
            if (depth <= 0) return null;
            var child = typeof(RectTransform) == type || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            child.transform.SetParent(name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ? s_Prefabs : owner.transform, false);
            if (type == typeof(GameObject)) return child;
            var component = child.GetComponent(type) ?? child.AddComponent(type);
            if (component is TMP_Text text) text.font = Asset<TMP_FontAsset>("Fonts/Placeholder-Medium");
            if (component is MonoBehaviour script && type.Assembly == typeof(GameController).Assembly) FillFields(Deserialized(script), depth - 1);
            return component;
        }
    }
}
