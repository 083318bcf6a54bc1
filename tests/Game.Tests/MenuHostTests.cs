/*
 * Drives the whole game through Host.Program with scripted input. Run writes the script to
 * input.txt in the data folder and runs the host for a given number of 0.05 s frames, returning a
 * summary text. Tests search that text for fragments such as the currency or the error counts.
 * After a run, the tests inspect files under the data folder and the state left in singletons such
 * as CampaignStateManager, GameManager, SaveMenu and SettingsHandler. The first test then resets
 * the engine loop and runs a second script on the same folder.
 */
using System.IO;
using System.Linq;
using Global;
using Menus;
using Settings;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>The menus from the host's start: profile slots, settings, pause, save, load, and a second run that keeps
    /// the settings and continues the autosave.</summary>
    public class MenuHostTests : EngineTest
    {
        // Three profiles; slot 0 deleted; slot 1 chosen, Custom, its starting currency set and tutorials off; a new game (its
        // handbook closed); paused: saved without a name and as "My game", which is then loaded; paused again: the
        // options' master volume and first key binding changed and accepted.
        const string FirstRun = @"
wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/1
+1 button ProfileSelect/Slots/2
+1 button ProfileSelect/Slots/0/existingSlot/existingDeleteButton
+1 button MessageHandler/MenuDialogs/Dialog(Clone)/Buttons/TextButton(Clone)
+25 button ProfileSelect/Slots/1
+1 button MainMenu/settingsButton
+1 button Settings/tabsPanel/Tab(Clone)[1]
+1 choose Settings/gameplaySettingsPanel/Difficulty/Dropdown 0
+1 slide Settings/gameplaySettingsPanel/SliderSetting(Clone)/Slider 1500
+1 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[2]/Toggle
+1 button Settings/acceptButton
+1 button MainMenu/newGameButton
wait Main
+50 key Escape
+166 key Escape
+5 button PauseMenu/saveButton
+5 type SaveMenu/SaveName
+1 button SaveMenu/saveButton
+5 button UI/MenuDialogs/Dialog(Clone)[0]/Buttons/TextButton(Clone)
+5 type SaveMenu/SaveName My game
+1 button SaveMenu/saveButton
+5 button UI/MenuDialogs/Dialog(Clone)[1]/Buttons/TextButton(Clone)
+5 button SaveMenu/closeButton
+5 button PauseMenu/loadButton
+5 button LoadMenu/List/LoadButton(Clone)
+5 button UI/MenuDialogs/Dialog(Clone)[2]/Buttons/TextButton(Clone)
wait Main
+10 key Tab
+45 key Escape
+5 button PauseMenu/optionsButton
+5 button Settings/tabsPanel/Tab(Clone)[3]
+1 slide Settings/audioSettingsPanel/SliderSetting(Clone)/Slider 0.5
+1 button Settings/tabsPanel/Tab(Clone)[4]
+1 button Settings/controlsSettingsPanel/KeyMapSetting(Clone)/settingsButton
+5 key J
+5 button Settings/acceptButton
";

        /// <summary>
        /// The second script picks slot 1 again and continues, so it depends on the profile,
        /// settings and autosave the first run left on disk.
        /// </summary>
        const string SecondRun = "wait MainMenu\n+1 button ProfileSelect/Slots/1\n+1 button MainMenu/continueButton\nwait Main\n+5 key Tab\n";

        /// <summary>
        /// Each call overwrites the same input.txt.
        /// </summary>
        string Run(string input, int frames)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", "0.05", "--data", DataPath);
        }

        [Fact]
        public void PauseSaveLoadAndOptionsFromTheStartLastIntoASecondRun()
        {
            int mainLoads = 0;
            // Counts loads of the Main scene only. The handler is removed in finally even if the
            // run throws.
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> loaded = (scene, _) => mainLoads += scene.name == "Main" ? 1 : 0;
            SceneManager.sceneLoaded += loaded;
            string summary;
            try { summary = Run(FirstRun, 600); }
            finally { SceneManager.sceneLoaded -= loaded; }

            // Deleting slot 0 removed its folder, while slot 2 was created and kept its
            // profile.settings. The profile in use is named "1", from slot 1.
            Assert.False(Directory.Exists(Path.Combine(DataPath, "0")));
            Assert.True(File.Exists(Path.Combine(DataPath, "2", "profile.settings")));
            var campaign = CampaignStateManager.Instance;
            Assert.Equal("1", campaign.PlayerProfileState.profileName);
            // The spaces around the fragment keep a value such as 15000 from matching.
            Assert.Contains(" currency=1500 ", summary);

            // The script's last steps come after a second Escape, so the game ends paused, with
            // time stopped.
            Assert.True(PauseMenu.Instance.IsShown);
            Assert.Equal(0f, Time.timeScale);

            var saves = GameManager.Instance.Platform.SavesDirectory;
            var mission = Controller.StringsController.Instance.GetStringOrDefault("Mission.TemperateRiver.Name");
            Assert.True(File.Exists(Path.Combine(saves, mission + ".save")), "an empty name saves under the mission's name");
            Assert.True(File.Exists(Path.Combine(saves, "My game.save")));
            var listed = SaveMenu.Instance.GetComponentsInChildren<Menus.MenuElements.SaveButton>().Select(b => b.text.text);
            // The list is expected to show "My Game", while the file on disk is "My game.save".
            Assert.Contains("My Game", listed);
            Assert.Equal(2, mainLoads); // the new game, then the loaded save
            var saved = GameManager.Instance.Platform.LoadFile<Model.State.GameState>(Path.Combine(saves, "My game.save"));
            // The loaded game's seed equals the one stored in "My game.save", so the load used
            // that file.
            Assert.Equal(saved.mapState.seed, campaign.GameState.mapState.seed);

            // Five tabs are expected; the script's Tab(Clone)[4] is the controls tab.
            Assert.Equal(5, SettingsHandler.Instance.transform.Find("tabsPanel").childCount);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume"));
            // KeyTier1 is the binding the script changed by pressing J.
            Assert.Equal(Key.J, campaign.PlayerProfileState.settingsState.GetKeySetting("KeyTier1"));
            var seed = campaign.GameState.mapState.seed;

            // The second run uses the same data folder, so it reads what the first run wrote
            // there.
            EngineLoop.Reset();
            Run(SecondRun, 260);

            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            Assert.Equal(seed, CampaignStateManager.Instance.GameState.mapState.seed); // the first run's autosave
            Assert.Equal(0.5f, SettingsHandler.Instance.GetSetting<SliderSetting>("MasterVolume").GetValue());
            var key = SettingsHandler.Instance.GetSetting<KeyMapSetting>("KeyTier1");
            // The shown key text is compared with the keyboard's display name for J rather than a
            // fixed string.
            Assert.Equal(Keyboard.current[Key.J].displayName, key.transform.Find("Key").GetComponent<TextMeshProUGUI>().text);
        }

        [Fact]
        public void SavingTwiceWithoutANameAsksBeforeOverwritingTheSaveUnderTheMissionsName()
        {
            // Paused in a new game: saved without a name (under the mission's name), Ok; then again without a name.
            var summary = Run(NewGameWithoutTutorials + @"+20 key Escape
+5 button PauseMenu/saveButton
+5 type SaveMenu/SaveName
+1 button SaveMenu/saveButton
+5 button UI/MenuDialogs/Dialog(Clone)[0]/Buttons/TextButton(Clone)
+5 type SaveMenu/SaveName
+1 button SaveMenu/saveButton
", 420);

            // The summary has to report that no errors and no exceptions were logged.
            Assert.Contains("errors=0 exceptions=0", summary);
            var mission = Controller.StringsController.Instance.GetStringOrDefault("Mission.TemperateRiver.Name");
            Assert.True(File.Exists(Path.Combine(GameManager.Instance.Platform.SavesDirectory, mission + ".save")));
            // The second save waits for the player's Ok to overwrite the first, as a typed name that is already listed does.
            var shown = Object.FindObjectsOfType<View.UiHelpers.Panels.FlexibleTextDialog>()
                .SelectMany(d => d.GetComponentsInChildren<TMP_Text>()).Select(t => t.text);
            Assert.Contains(shown, t => t.StartsWith("Overwrite") && t.Contains(mission));
        }

        [Fact]
        public void DeletingAProfileDropsTheCurrentOneOnlyWhenItIsTheOneDeleted()
        {
            // Two frames are enough to create the singletons. The profiles are then made directly,
            // and the last one created is current, as the check below relies on.
            Host.Program.Run("--frames", "2", "--data", DataPath);
            var campaign = CampaignStateManager.Instance;
            campaign.CreateAndAssignNewProfile("1");
            campaign.CreateAndAssignNewProfile("2");

            campaign.DeletePlayerProfileFiles("1");
            Assert.False(Directory.Exists(Path.Combine(DataPath, "1")));
            // Deleting another profile removes its folder but keeps profile 2 assigned.
            Assert.True(campaign.HasPlayerProfileState());
            Assert.Equal("2", campaign.PlayerProfileState.profileName);

            campaign.DeletePlayerProfileFiles("2");
            // Deleting the current profile leaves no profile assigned.
            Assert.False(campaign.HasPlayerProfileState());
        }
    }
}
