using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Controller;
using Global;
using RenmeVia.PlatformHandlers;
using RenmeVia.Profiles.StateProviders;
using Settings.FontSettings;
using Settings.Languages;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// Does the editor's part for the tests: fills serialized fields before Awake (objects are built inactive, wired,
    /// then activated) and builds the persistent boot objects the way the boot scene holds them.
    /// </summary>
    internal static class BootWiring
    {
        static readonly List<LoadingScreenManager> s_LoadingScreens = new List<LoadingScreenManager>();

        internal static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        internal static T Get<T>(object target, string field)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Adds a component to an inactive object, lets <paramref name="wire"/> fill it, then wakes the object.</summary>
        internal static T Spawn<T>(string name, Action<T> wire = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            wire?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        internal static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>The boot scene's persistent objects, in the order they must wake (GameManager before the
        /// CampaignStateManager that reads its platform).</summary>
        internal static GameManager BootObjects()
        {
            // LoadingScreenManager never leaves SceneManager.sceneLoaded (in the game it lives as long as the program):
            // the managers of earlier tests, destroyed by EngineLoop.Reset, are taken off it here.
            foreach (var old in s_LoadingScreens.Where(m => !m).ToList())
            {
                SceneManager.sceneLoaded -= (UnityAction<Scene, LoadSceneMode>)Delegate.CreateDelegate(
                    typeof(UnityAction<Scene, LoadSceneMode>), old, "LoadingScreenLoaded");
                s_LoadingScreens.Remove(old);
            }
            Spawn<Initializer>("Initializer");
            var gm = Spawn<GameManager>("GameManager", g => Set(g, "stateProvider", ScriptableObject.CreateInstance<DefaultStateProvider>()));
            Spawn<CampaignStateManager>("CampaignStateManager", c => c.campaignData = Resources.Load<Data.CampaignData>("CampaignData"));
            s_LoadingScreens.Add(Spawn<LoadingScreenManager>("LoadingScreenManager"));
            Spawn<GlobalCanvas>("GlobalCanvas", g =>
            {
                Set(g, "fullscreenImage", Child<Image>(g.gameObject, "Fullscreen"));
                g.fullscreenCanvasGroup = Child<CanvasGroup>(g.gameObject, "FullscreenGroup");
                g.generatingCanvasGroup = Child<CanvasGroup>(g.gameObject, "Generating");
                g.loadingCanvasGroup = Child<CanvasGroup>(g.gameObject, "Loading");
                g.savesAutoCanvasGroup = Child<CanvasGroup>(g.gameObject, "SavesAuto");
                g.loadingSlider = Child<Slider>(g.gameObject, "LoadingBar");
                Set(g, "versionText", Child<TextMeshProUGUI>(g.gameObject, "Version"));
                Set(g, "loading", new GameObject[0]);
            });
            LoadingScreenManager.IsLoading = false;
            return gm;
        }

        /// <summary>A StringsController reading the given tables (and <paramref name="defaultTsv"/> for any other language),
        /// with the fonts of the game's FontSettings asset.</summary>
        internal static StringsController Strings(string defaultTsv, params (AvailableLanguages language, string tsv)[] tables)
        {
            var languages = ScriptableObject.CreateInstance<LanguageSettingsObject>();
            languages.languages = new List<LanguageSetting>();
            foreach (var (language, tsv) in tables)
                languages.languages.Add(new LanguageSetting { availableLanguages = language, stringTable = new TextAsset(tsv) });
            return Spawn<StringsController>("Strings", s =>
            {
                Set(s, "languages", languages);
                Set(s, "fonts", Resources.Load<FontSettings>("Settings/FontSettings"));
                s.DefaultLanguageTSV = new TextAsset(defaultTsv);
            });
        }
    }
}
