/*
 * Exercises SettingsState on its own, built with a null argument or from JSON through JsonUtility.
 * The tests cover key bindings: unknown names, resetting to a default, and defaults filled into a
 * saved state that has no bindings. They also cover bool, int and float values with caller
 * defaults, and how SettingsKeys.UsePlayerPrefs splits machine settings from profile settings.
 */
using Config;
using Model.State;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Game.Tests
{
    /// <summary>The profile's SettingsState (key bindings, bools) and which settings live in PlayerPrefs (MenuHostTests keeps
    /// a changed binding across two runs).</summary>
    public class SettingsTests : EngineTest
    {
        [Fact]
        public void OnlyKnownBindingsCanBeRebound()
        {
            var settings = new SettingsState(null);

            // A name with no default binding is ignored, so both the current lookup and the
            // default lookup give Key.None.
            settings.SetKeySetting("KeyUnknown", Key.Q);

            Assert.Equal(Key.None, settings.GetKeySetting("KeyUnknown"));
            Assert.Equal(Key.None, settings.GetDefaultKeySetting("KeyUnknown"));
        }

        [Fact]
        public void ResettingABindingRestoresItsDefault()
        {
            var settings = new SettingsState(null);
            // H differs from KeyHandbook's default of Tab, so the reset below has something to
            // undo.
            settings.SetKeySetting(SettingsKeys.KeyHandbook, Key.H);
            Assert.Equal(Key.H, settings.GetKeySetting(SettingsKeys.KeyHandbook));

            settings.ResetKeyToDefaultSetting(SettingsKeys.KeyHandbook);

            Assert.Equal(Key.Tab, settings.GetKeySetting(SettingsKeys.KeyHandbook));
        }

        [Fact]
        public void AnUnsetValueGivesTheCallersDefaultAndALaterSetReplacesTheFirst()
        {
            var settings = new SettingsState(null);
            // Nothing has been set yet, so each getter hands back the default passed in, here true
            // and 0.5.
            Assert.True(settings.GetBoolSetting("EnableHints", true));
            Assert.Equal(0.5f, settings.GetFloatSetting("MasterVolume", 0.5f));

            settings.SetBoolSetting("EnableHints", false);
            settings.SetBoolSetting("EnableHints", true);
            settings.SetIntSetting("Resolution", 3);
            settings.SetIntSetting("Resolution", 4);

            // The default passed here is false, so true can only come from the stored value;
            // Resolution reads 4, so the second set replaced the first.
            Assert.True(settings.GetBoolSetting("EnableHints", false));
            Assert.Equal(4, settings.GetIntSetting("Resolution", 0));
        }

        [Fact]
        public void ASavedStateWithoutBindingsGetsTheDefaultBindings()
        {
            // All four lists are present but empty, including keySettings, yet the asserts find
            // Digit1 for KeyTier1 and X for KeyZoomOut after reading.
            var loaded = JsonUtility.FromJson<SettingsState>("{\"boolSettings\":[],\"floatSettings\":[],\"intSettings\":[],\"keySettings\":[]}");

            Assert.Equal(Key.Digit1, loaded.GetKeySetting(SettingsKeys.KeyTier1));
            Assert.Equal(Key.X, loaded.GetKeySetting(SettingsKeys.KeyZoomOut));
        }

        [Theory]
        [InlineData(SettingsKeys.MasterVolume, true)]
        [InlineData(SettingsKeys.EdgePanningEnabled, false)]
        public void MachineSettingsLiveInPlayerPrefsAndTheRestInTheProfile(string key, bool inPlayerPrefs)
        {
            // MasterVolume is kept in PlayerPrefs, while EdgePanningEnabled stays in the profile's
            // SettingsState.
            Assert.Equal(inPlayerPrefs, SettingsKeys.UsePlayerPrefs(key));
        }
    }
}
