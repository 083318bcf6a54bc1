using System;
using System.Collections.Generic;
using System.Reflection;
using Controller;
using Controller.Map;
using Data;
using Data.TutorialVideoRecoding;
using Global;
using Model;
using Model.State;
using RenmeVia.Profiles.StateProviders;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SoundManager;
using Utils;
using View;
using Lib.View;
using View.Decor;
using View.Effects;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>
    /// Builds the game's own objects the way the boot and Main scenes hold them: one GameObject per root
    /// component, its serialized fields filled before it wakes (as a scene file would), then woken.
    /// </summary>
    public static class MapScene
    {
        /// <summary>Sets a serialized field (public or private, also of a base class) as the scene file would.</summary>
        public static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>What the engine's deserializer leaves in a game script's serialized fields that the scene doesn't set:
        /// empty strings, lists and arrays, and an instance of each [Serializable] class (engine objects stay null).</summary>
        public static T Deserialized<T>(T target, int depth = 0) where T : class
        {
            if (target == null || depth > 7 || target.GetType().Assembly != typeof(GameController).Assembly) return target;
            for (var t = target.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(target) != null) continue;
                    var type = f.FieldType;
                    if (type == typeof(string)) f.SetValue(target, "");
                    else if (type.IsArray && type.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
                    else if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(UnityEngine.Object).IsAssignableFrom(type)
                             && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(System.Type.EmptyTypes) != null)
                        f.SetValue(target, Deserialized(Activator.CreateInstance(type), depth + 1));
                }
            return target;
        }

        /// <summary>A root object holding component T: added while inactive, its fields deserialized and configured, then
        /// activated (Awake runs).</summary>
        public static T Add<T>(Action<T> configure = null, bool active = true) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            var c = Deserialized(go.AddComponent<T>());
            configure?.Invoke(c);
            go.SetActive(active);
            return c;
        }

        /// <summary>A blank material in each empty material slot (the shaders draw nothing here, but their setters run).</summary>
        public static T BlankMaterials<T>(T target) where T : UnityEngine.Object
        {
            for (var t = target.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(Material) && f.GetValue(target) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        f.SetValue(target, new Material((Shader)null) { name = f.Name });
            return target;
        }

        static GameObject s_Prefabs;

        /// <summary>A prefab: a template kept under an inactive holder, so it never runs; its copies do.</summary>
        public static T Prefab<T>(string name) where T : Component
        {
            if (!s_Prefabs) { s_Prefabs = new GameObject("Prefabs"); s_Prefabs.SetActive(false); }
            return Child<T>(s_Prefabs, name);
        }

        public static T Child<T>(Component parent, string name) where T : Component => Child<T>(parent.gameObject, name);

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return Deserialized(go.AddComponent<T>());
        }

        /// <summary>
        /// The persistent boot objects: GameManager (which builds the platform) and CampaignStateManager with a new
        /// profile "test" that has chosen its difficulty and played the tutorial, so Main starts in the default mode.
        /// </summary>
        public static CampaignStateManager Boot(CampaignData campaign = null)
        {
            Add<GameManager>(g => Set(g, "stateProvider", ScriptableObject.CreateInstance<DefaultStateProvider>()));
            var csm = Add<CampaignStateManager>(c => c.campaignData = campaign ?? Resources.Load<CampaignData>("CampaignData"));
            Add<SceneReferences>(); // every scene of the game has one
            Add<GlobalCanvas>(g =>
            {
                T Child<T>(string name) where T : Component
                {
                    var go = new GameObject(name);
                    go.transform.SetParent(g.transform, false);
                    return go.AddComponent<T>();
                }
                Set(g, "fullscreenImage", Child<Image>("Fullscreen"));
                g.fullscreenCanvasGroup = Child<CanvasGroup>("FullscreenGroup");
                g.generatingCanvasGroup = Child<CanvasGroup>("Generating");
                g.loadingCanvasGroup = Child<CanvasGroup>("Loading");
                g.savesAutoCanvasGroup = Child<CanvasGroup>("SavesAuto");
                g.loadingSlider = Child<Slider>("LoadingBar");
                Set(g, "versionText", Child<TextMeshProUGUI>("Version"));
                Set(g, "loading", new GameObject[0]);
            });
            csm.CreateAndAssignNewProfile("test");
            var profile = csm.PlayerProfileState;
            profile.difficultyState.hasSelectedDifficulty = true;
            profile.hasSeenStartingHandbook = true;
            profile.hasPlayedTutorial = true;
            return csm;
        }

        /// <summary>
        /// The view side of the map as the Main scene holds it (art left blank): MapController's tile prefabs and grid
        /// parents, and the singletons its Start reaches, so the frame loop builds and links the gameplay grid.
        /// </summary>
        public static void ViewGrid()
        {
            var map = MapController.Instance;
            Set(map, "mainGridParent", new GameObject("MainGrid").transform);
            Set(map, "offsetGridParent", new GameObject("OffsetGrid").transform);
            map.waterParent = new GameObject("Water").transform;
            var cell = Prefab<GameplayTile>("GameplayTile");
            Deserialized(cell.gameObject.AddComponent<CellVisuals>());
            Set(Deserialized(cell.gameObject.AddComponent<Burnable>()), "fireEffect", Prefab<ParticleSystem>("Fire"));
            Set(cell, "tileCollider", new GameObject("Collider").transform);
            cell.TileCollider.SetParent(cell.transform, false);
            Child<GameplayTileDecorator>(cell, "Decorator");
            Set(map, "gameplayTilePrefab", cell);
            var corner = Prefab<LandscapeTile>("LandscapeTile");
            Deserialized(corner.gameObject.AddComponent<TransitionTileConstructor>());
            var quad = Prefab<TileMeshes>("BasicQuad");
            quad.ground = Child<MeshRenderer>(quad, "Ground").gameObject;
            quad.ground.AddComponent<MeshFilter>();
            Set(corner, "basicQuadPrefab", quad);
            Set(map, "landscapeTilePrefab", corner);
            // The prefab a water tile places (art left blank: a cube mesh and a flat quad).
            var morpher = Prefab<WaterCubeMorpher>("WaterCubeMorpher");
            var cube = Child<MeshFilter>(morpher, "Cube");
            cube.gameObject.AddComponent<MeshRenderer>();
            Set(morpher, "waterCube", cube);
            Set(morpher, "waterQuad", Child<MeshRenderer>(morpher, "Quad").gameObject);
            Framework.ScriptableObjectSingleton<PrefabHolder>.Instance.waterCubeMorpherPrefab = morpher;
            // The undo button's sound (the audio asset's banks are left empty otherwise).
            var undo = ScriptableObject.CreateInstance<EffectSoundBank>();
            undo.name = "Undo";
            Set(undo, "clips", new[] { new AudioClip { name = "undo", length = 0.5f } });
            Framework.ScriptableObjectSingleton<AudioHolder>.Instance.undoSound = undo;
            // The camera carries the shader helper (water and terrain masks) and the undo glitch.
            var camera = new GameObject("Main Camera");
            camera.SetActive(false);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            Set(camera.AddComponent<Rewind>(), "rewindMaterial", new Material((Shader)null));
            Add<ControlsHandler>();
            Deserialized(camera.AddComponent<CameraController>());
            BlankMaterials(Deserialized(camera.AddComponent<ShaderHelper>()));
            camera.SetActive(true);
            var bounce = Prefab<BounceTile>("BounceTile");
            bounce.GroundRenderer = Child<MeshRenderer>(bounce, "Ground");
            bounce.WaterRenderer = Child<MeshRenderer>(bounce, "Water");
            bounce.SideRenderer = Child<MeshRenderer>(bounce, "Side");
            foreach (var r in new[] { bounce.GroundRenderer, bounce.WaterRenderer, bounce.SideRenderer }) r.sharedMaterial = new Material((Shader)null);
            Add<BounceTilePoolHandler>(b => Set(b, "bounceTilePrefab", bounce));
            Add<SelectionHandler>();
            // The leaves that fly currency to the UI (art left blank).
            Add<ResourceTornadoHandler>(r =>
            {
                r.resourceOriginOnUi = new GameObject("CurrencyPoint").transform;
                Set(r, "climateOnUi", new GameObject("ClimatePoint").transform);
                foreach (var f in new[] { "leafUp", "leafDown", "leafRecycle" }) Set(r, f, Prefab<RotatingFlyingObject>(f));
                foreach (var f in new[] { "tempUpPrefab", "tempDownPrefab", "humUpPrefab", "humDownPrefab" }) Set(r, f, Prefab<MeshRenderer>(f).gameObject);
            });
            Add<CloudSpawner>(c => Set(c, "cloudParticles", new GameObject("Clouds").AddComponent<ParticleSystem>()));
            Add<MeshCombiningHandler>();
            Add<LodSpriteAtlas>();
            Add<PersistentPropsController>();
            Add<AnimalsHandler>();
        }

        /// <summary>Main with its view grid, run until MapController has built and linked the grid.</summary>
        public static GameController Live(Tile[,] tiles)
        {
            var game = MainScene(tiles);
            ViewGrid();
            for (int i = 0; i < 30 && !MapController.Instance.Initialized; i++) EngineLoop.Step(0.02f);
            if (!MapController.Instance.Initialized) throw new InvalidOperationException("The map's grid was not built.");
            return game;
        }

        /// <summary>A size x size grid of one type at one height.</summary>
        public static Tile[,] Grid(Type type, int height = 0, int size = 64)
        {
            var tiles = new Tile[size, size];
            for (int x = 0; x < size; x++)
                for (int z = 0; z < size; z++)
                    tiles[x, z] = new Tile(type, x, z, height);
            return tiles;
        }

        /// <summary>A new TemperateRiver game state (loadout from its mission data) on the given tiles.</summary>
        public static GameState NewState(Tile[,] tiles)
        {
            var state = new GameState(Mission.TemperateRiver, null);
            state.mapState = new MapState(tiles, new Vector2(12.5f, 40f));
            return state;
        }

        /// <summary>
        /// Boots, hands the state to CampaignStateManager (as LoadingScreenManager does before loading Main) and adds
        /// the Main scene's model-side controllers. The UI roots stay inactive (nothing drawn); the view grid is added
        /// by ViewGrid for the tests that need it.
        /// </summary>
        public static GameController MainScene(Tile[,] tiles, CampaignData campaign = null)
        {
            var csm = Boot(campaign);
            csm.GameState = NewState(tiles);
            Add<UIHandler>(active: false);
            Add<ProgressionInterfaceHandler>(active: false);
            Add<InterfaceController>();
            Add<MapSyncController>(m =>
            {
                Set(m, "numberOfDivisions", 4f);
                Set(m, "timeBetweenUpdates", 0.1f);
            });
            Add<MapController>();
            Add<Atlas>(a =>
            {
                // The atlas assets in their plainest form: one small texture for greenery, a material and its compute shader.
                var holder = ScriptableObject.CreateInstance<AtlasTextureHolder>();
                holder.additionalGreeneryElements = new Dictionary<Region, AtlasTextureHolder.AtlasData>();
                holder.AtlasElements = new[]
                {
                    new AtlasTextureHolder.AtlasElement
                    {
                        TileTypes = new[] { Type.Greenery },
                        AtlasData = new AtlasTextureHolder.AtlasData { Texture = new Texture2D(4, 4), Tint = Color.white }
                    }
                };
                Set(a, "atlasTextureHolder", holder);
                Set(a, "textureSize", 8);
                Set(a, "padding", 1);
                Set(a, "atlasMaterial", new Material((Shader)null));
                Set(a, "atlasCompute", Activator.CreateInstance(typeof(ComputeShader), true));
            });
            // The video recorder sits in Main inactive; GameController reads whether it is active.
            var recorder = Add<TutorialVideoRecorder>(active: false);
            return Add<GameController>(g => Set(g, "tutorialVideoRecorder", recorder));
        }
    }
}
