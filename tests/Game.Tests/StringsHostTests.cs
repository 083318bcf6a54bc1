/*
 * Runs the host program on scripted menu input with the shipped string tables, then checks both
 * the summary string it returns and the live scene it leaves behind. Run puts "wait MainMenu"
 * before each script and resets a private static of the profile handler, so every run starts like
 * a fresh launch. Between two runs, EngineLoop.Reset lets the second read back what the first
 * saved. The current culture is process-wide state that the switch changes, so Dispose restores it
 * after each test. NoRawKeyShown and Tabs scan every live TextMeshProUGUI label.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils.UiAnimation;
using View.Handlers;
using Xunit;

namespace Game.Tests
{
    /// <summary>The language switch from the host's start, with the shipped string tables: the profile panel's arrows and
    /// the settings screen change the texts, the culture and the fonts, and the choice holds in a second run.</summary>
    public class StringsHostTests : EngineTest
    {
        /// <summary>
        /// Matches a label still showing a string-table key: a dotted key under one of the listed
        /// prefixes anywhere in the text, such as "Ui.PopupPanels", or a whole text that is just a
        /// dot and a capitalised word.
        /// </summary>
        static readonly Regex RawKey = new Regex(@"\b(Ui|Building|Type|Animal|Mission|Region|Power|Climate|Photo)\.[A-Z]\w*|^\.[A-Z]\w*$");

        /// <summary>
        /// Read when the test instance is created, before any run changes the culture, so Dispose
        /// can put it back.
        /// </summary>
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public override void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            // Clearing the thread defaults too keeps any default set during a run out of later
            // tests.
            CultureInfo.DefaultThreadCurrentCulture = null;
            CultureInfo.DefaultThreadCurrentUICulture = null;
            base.Dispose();
        }

        /// <summary>A run of the host as a new process: the game's statics start over.</summary>
        string Run(int frames, string input)
        {
            // Reflection is needed because the field is private and static; a second run in the
            // same process would otherwise start with the value the first run left.
            typeof(ProfileSelectionHandler).GetField("_hasProfileBeenSelectedOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, "wait MainMenu\n" + input);
            return Host.Program.Run("--frames", frames.ToString(), "--data", DataPath, "--input", file);
        }

        /// <summary>An object by its path from a root, active or not.</summary>
        static T Find<T>(string path)
        {
            // In "Settings/acceptButton", the root "Settings" comes from GameObject.Find, which
            // sees only active objects, and "acceptButton" from Transform.Find, which also reaches
            // inactive children; the path must contain a slash.
            int slash = path.IndexOf('/');
            return GameObject.Find(path.Substring(0, slash)).transform.Find(path.Substring(slash + 1)).GetComponent<T>();
        }

        static string Text(string path) => Find<TextMeshProUGUI>(path).text;

        static string[] Tabs() => Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.transform.parent.name == "Tab(Clone)").Select(t => t.text).ToArray();

        /// <summary>No active label outside a hidden panel shows a key.</summary>
        static void NoRawKeyShown()
        {
            // A label is skipped when any UiTweener above it reports hidden; inactive ancestors
            // are included, so text in a closed panel is not counted.
            var shown = Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => RawKey.IsMatch(t.text) && !t.GetComponentsInParent<UiTweener>(true).Any(u => u.IsHidden));
            // Selecting name and text makes a failure list each offending label.
            Assert.Empty(shown.Select(t => t.name + ": " + t.text));
        }

        [Fact]
        public void TheProfilePanelsArrowSwitchesTextsCultureAndFontsAndTheChoiceHolds()
        {
            // The profile panel's right arrow comes before the slot clicks, then the settings
            // screen opens so its tabs and difficulty label can be read.
            var summary = Run(600, "+1 button ProfileSelect/rightButton\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/settingsButton\n");

            Assert.Contains("scene=MainMenu", summary);
            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Jeu", Tabs());
            Assert.Equal("Placeholder-Latin-Medium", Find<TextMeshProUGUI>("Settings/gameplaySettingsPanel/Difficulty/Label").font.name);
            NoRawKeyShown();

            // A second run with no input shows that French was saved and is applied again at
            // startup.
            EngineLoop.Reset();
            Run(600, "");

            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Equal("Français", Text("ProfileSelect/Language"));
            Assert.Equal("Profil 0", Text("ProfileSelect/Slots/0/existingSlotName"));
            Assert.Equal("Nouveau profil", Text("ProfileSelect/Slots/1/newSlotText"));
        }

        [Fact]
        public void TheSettingsLanguageSwitchesTextsAndCultureAndTheChoiceHolds()
        {
            Run(600, "+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/settingsButton\n");

            Assert.Equal("en", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Gameplay", Tabs());
            NoRawKeyShown();

            // The player picks the second option of the language list (the host's input has no verb for a list item).
            var languages = Find<TMP_Dropdown>("Settings/generalSettingsPanel/Language/Dropdown");
            Assert.Equal(new[] { "English", "Français" }, languages.options.Select(o => o.text));
            // No host input verb picks a list item, so the value is set directly; the two frames
            // after accept let the labels update before they are read.
            languages.value = 1;
            Find<Button>("Settings/acceptButton").onClick.Invoke();
            Frames(2);

            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Jeu", Tabs());

            EngineLoop.Reset();
            Run(600, "+1 button ProfileSelect/Slots/0\n+1 button MainMenu/settingsButton\n");

            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Contains("Jeu", Tabs());
            Assert.Equal("Français", Find<TMP_Dropdown>("Settings/generalSettingsPanel/Language/Dropdown").captionText.text);
        }

        [Fact]
        public void InFrenchTheTier2DialsHoverAndTheBuildingPopUpsHeadingsShowTheirTexts()
        {
            // host/play/tier2-french.txt: French chosen in the settings, the first mission's tier 2 by the cheat, the pointer
            // over its dial's three segments, then a tier-2 building's button pressed.
            typeof(ProfileSelectionHandler).GetField("_hasProfileBeenSelectedOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var input = Path.Combine(Repository(), "host", "play", "tier2-french.txt");
            var summary = Logged(() => Host.Program.Run("--input", input, "--frames", "400", "--dt", "0.1", "--data", DataPath), out var log);

            // The trailing space keeps "tier=2" from matching a longer tier number.
            Assert.Contains("mission=TemperateRiver tier=2 ", summary);
            Assert.Contains("the hover pop-up shows \"Forêt tropicale : 0<size=75%>%</size>\"", log);
            Assert.Contains("the building pop-up shows \"Hydroponium\": \"Fait pousser des plantes dans l’eau et répand la verdure alentour.\" (\"Nécessite\", \"Fournit\")", log);
            Assert.DoesNotContain("Ui.PopupPanels", log);
            Assert.EndsWith("errors=0 exceptions=0", summary);
        }

        [Fact]
        public void TheGameScenesHudShowsTheChosenLanguage()
        {
            // The new-game button and the extra frames bring the run into the Main scene, where
            // the HUD's French line is checked.
            var summary = Run(700, "+1 button ProfileSelect/rightButton\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/newGameButton\n");

            Assert.Contains("scene=Main", summary);
            Assert.Equal("fr", CultureInfo.CurrentCulture.Name);
            Assert.Contains(Object.FindObjectsOfType<TextMeshProUGUI>(), t => t.text == "Des volées d’oiseaux survolent de nouveau la terre.");
            NoRawKeyShown();
        }
    }
}
