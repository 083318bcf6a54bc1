using System.Collections.Generic;
using System.Linq;
using View.Tiles.Landscape;
using View.Tiles.New.Landscape;
using Shape = View.Handlers.HighlightShapeComponent.HighlightShape;
using System.Reflection;
using Data;
using View.Buildings;
using View.Handlers;
using Type = Model.Type;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Base of the view-side tests: a fresh mouse and keyboard per test (their press frames would otherwise carry over
    /// into the next test, whose frame count starts again at 0), and the exceptions the frame loop logged.
    /// </summary>
    public abstract class ViewTest : EngineTest
    {
        protected readonly List<string> Exceptions = new List<string>();

        protected ViewTest()
        {
            new Mouse().MakeCurrent();
            new Keyboard().MakeCurrent();
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string condition, string stack, LogType type)
        {
            if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stack);
        }

        /// <summary>Fails on an exception the frame loop logged from a method of <paramref name="typeName"/> (the rest of
        /// the scene is partly wired, so other objects may throw).</summary>
        protected void AssertNoExceptionsFrom(string typeName) =>
            Assert.True(!Exceptions.Any(e => e.Contains(typeName + ".")), Exceptions.FirstOrDefault(e => e.Contains(typeName + ".")));

        /// <summary>The audio asset with a silent bank in each empty slot (its banks are left empty otherwise).</summary>
        protected static void Sounds()
        {
            var audio = Framework.ScriptableObjectSingleton<Data.AudioHolder>.Instance;
            foreach (var f in audio.GetType().GetFields())
                if (f.FieldType == typeof(SoundManager.EffectSoundBank) && f.GetValue(audio) == null)
                {
                    var bank = ScriptableObject.CreateInstance<SoundManager.EffectSoundBank>();
                    bank.name = f.Name;
                    MapScene.Set(bank, "clips", new[] { new AudioClip { name = f.Name, length = 0.1f } });
                    f.SetValue(audio, bank);
                }
        }

        readonly List<(System.Collections.IDictionary lookup, object key)> m_Registered = new List<(System.Collections.IDictionary, object)>();

        /// <summary>A view-building prefab for <paramref name="type"/> in the prefab asset's lookup (its building table is
        /// left empty otherwise); with <paramref name="footprint"/> above 0 it goes to the burnt-building table for that size.
        /// Taken out again after the test.</summary>
        protected ViewBuilding BuildingPrefab(Type type, int footprint = 0)
        {
            var vb = MapScene.Prefab<ViewBuilding>(type.ToString());
            vb.type = type;
            vb.buildingModel = new GameObject("Model");
            vb.buildingModel.transform.SetParent(vb.transform, false);
            var holder = Framework.ScriptableObjectSingleton<PrefabHolder>.Instance;
            var field = typeof(PrefabHolder).GetField(footprint > 0 ? "_burntBuildingLookup" : "_buildingTypeLookup", BindingFlags.Instance | BindingFlags.NonPublic);
            var lookup = (System.Collections.IDictionary)field.GetValue(holder);
            object key = footprint > 0 ? footprint : (object)type;
            lookup[key] = vb;
            m_Registered.Add((lookup, key));
            return vb;
        }

        /// <summary>Main's live grid (MapScene.Live) with the sounds, particle effects and achievement tracker that
        /// placing a building reaches.</summary>
        protected static Controller.GameController Live(Model.Tile[,] tiles)
        {
            Sounds();
            var game = MapScene.Live(tiles);
            Effects();
            MapScene.Add<External.AchievementsHandler>();
            return game;
        }

        static readonly FieldInfo s_HolderInstance =
            typeof(Framework.ScriptableObjectSingleton<HighlightTileHolder>).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);

        protected Transform m_Cached, m_NonCached;

        /// <summary>The highlight pieces in their plainest form: one pooled prefab per shape, and the holder's table of
        /// four-corner keys (index x + 2y around the corner) → shape, as its generator would fill it.</summary>
        protected HighlightHandler Highlights()
        {
            MapScene.Add<ColorHandler>(c => { c.buildingAllowedColor = Color.green; c.buildingAffectedColor = Color.red; });
            MapScene.Add<HighlightPoolHandler>(p => MapScene.Set(p, "shapeData", System.Enum.GetValues(typeof(Shape)).Cast<Shape>().Select(s =>
            {
                var piece = MapScene.Prefab<HighlightShapeComponent>(s.ToString());
                piece.highlightShape = s;
                piece.gameObject.AddComponent<MeshRenderer>();
                MapScene.Set(piece.gameObject.AddComponent<HighlightMesh>(), "meshCollider", piece.gameObject.AddComponent<Collider>());
                return new HighlightPoolHandler.ShapeData { shape = s, count = 4, prefab = piece.gameObject, parent = new GameObject(s + "Pool").transform };
            }).ToList()));
            var holder = ScriptableObject.CreateInstance<HighlightTileHolder>();
            var table = new Dictionary<int, HighlightTileVariant>();
            for (int bits = 1; bits < 16; bits++)
            {
                var key = Enumerable.Range(0, 4).Select(i => (bits & (1 << i)) != 0).ToArray();
                int n = key.Count(k => k);
                var shape = n == 4 ? Shape.Square : n == 3 ? Shape.Concave : n == 1 ? Shape.Convex
                    : key[0] == key[3] ? Shape.Cross : Shape.Straight;
                var prefab = MapScene.Prefab<HighlightShapeComponent>("Key" + bits);
                prefab.highlightShape = shape;
                table[HighlightTileVariant.HashCode(key)] = new HighlightTileVariant { key = key, result = prefab.gameObject };
            }
            MapScene.Set(holder, "_hashedDictionary", table);
            s_HolderInstance.SetValue(null, holder);
            m_Cached = new GameObject("Cached").transform;
            m_NonCached = new GameObject("NonCached").transform;
            return MapScene.Add<HighlightHandler>(h =>
            {
                MapScene.Set(h, "cachedParent", m_Cached);
                MapScene.Set(h, "nonCachedParent", m_NonCached);
                foreach (var f in new[] { "tutorialParent", "warningParent", "persistentHighlightParent", "abilityTargetParent", "abilityAreaParent", "animalAreaParent" })
                    MapScene.Set(h, f, new GameObject(f).transform);
            });
        }

        /// <summary>ParticleEffectsHandler with a blank prefab in each effect slot (the particles draw nothing here).</summary>
        protected static ParticleEffectsHandler Effects() => MapScene.Add<ParticleEffectsHandler>(p =>
        {
            foreach (var f in typeof(ParticleEffectsHandler).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType == typeof(ParticleSystem) && f.GetValue(p) == null) f.SetValue(p, MapScene.Prefab<ParticleSystem>(f.Name));
                else if (f.FieldType == typeof(GameObject) && f.GetValue(p) == null) f.SetValue(p, MapScene.Prefab<ParticleSystem>(f.Name).gameObject);
        });

        protected static Mouse Mouse => Mouse.current;

        /// <summary>Presses (or releases) the left button at a screen point between frames.</summary>
        protected static void Left(bool down, Vector2 at)
        {
            Mouse.SetPosition(at);
            Mouse.SetButton(MouseButton.Left, down);
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            foreach (var (lookup, key) in m_Registered) lookup.Remove(key);
            s_HolderInstance.SetValue(null, null);
            base.Dispose();
            new Mouse().MakeCurrent();
            new Keyboard().MakeCurrent();
        }
    }
}
