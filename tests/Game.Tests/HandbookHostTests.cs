using System.IO;
using System.Linq;
using Controller;
using Global;
using Lib.InteractionModes;
using TMPro;
using UnityEngine;
using View.HandbookPrototype;
using Xunit;

namespace Game.Tests
{
    /// <summary>From the host's start, played with the host's input (frames at 10 a second): the first mission's tutorial
    /// through its steps (after the intro, its handbook and the difficulty choice) to its end by its own goal, and the handbook its
    /// handbook step asks for.</summary>
    public class HandbookHostTests : EngineTest
    {

        string Run(string input, int frames)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", "0.1", "--data", DataPath);
        }

        /// <summary>More of the player's input on the world the run left, frame 0 being the next frame, for that many frames
        /// or until the condition holds; the errors and exceptions logged meanwhile.</summary>
        static string Play(string input, int frames, System.Func<bool> until = null)
        {
            int errors = 0;
            Application.LogCallback count = (text, stack, type) => { if (type == LogType.Exception || type == LogType.Error) errors++; };
            Application.logMessageReceived += count;
            var script = Host.InputScript.Parse(input);
            for (int frame = 0; frame < frames && !(until?.Invoke() ?? false); frame++)
            {
                script.Apply(frame);
                EngineLoop.Step(0.1f);
            }
            Application.logMessageReceived -= count;
            return $"errors={errors}";
        }

        const string Drop = "+3 pointer 960 540\n";
        static string Build(string type, int x, int z, int wait) => $"+{wait} button {type}Button\n+1 tile {x} {z}\n+1 click\n";
        static string Irrigator(int x, int z) => Build("Irrigator", x, z, 5) + Drop;
        /// <summary>A turbine with four toxin scrubbers around it.</summary>
        static string Cluster(int x, int z) => Build("Turbine", x, z, 5) + Build("ToxinScrubber", x - 3, z, 3) + Build("ToxinScrubber", x, z - 3, 3)
            + Build("ToxinScrubber", x + 3, z - 1, 3) + Build("ToxinScrubber", x - 1, z + 3, 3) + Drop;

        static string[] OpenPages() => HandbookHandler.Instance.GetComponentsInChildren<HandbookPage>().Select(p => p.name).ToArray();

        [Fact]
        public void TheTutorialsStepsRunOnDialogsACameraMoveAndPlacementsItsHandbookStepOpensTheBookAndItsEndIsSaved()
        {
            // Steps 1-2 and 4 by their OK buttons, 3 by panning with W (then S back), 5 a turbine, 6 four toxin scrubbers,
            // 7 an irrigator turned with R, 8 three irrigators.
            var summary = Run(NewGameToTheTutorial + @"+15 button UI/TutorialPanel/Panel/OkButton
+15 button UI/TutorialPanel/Panel/OkButton
+15 hold W 10
+12 hold S 10
+15 button UI/TutorialPanel/Panel/OkButton
+20 button TurbineButton
+1 tile 13 13
+1 click
+20 button ToxinScrubberButton
+1 tile 10 13
+1 click
+3 button ToxinScrubberButton
+1 tile 13 10
+1 click
+3 button ToxinScrubberButton
+1 tile 17 12
+1 click
+3 button ToxinScrubberButton
+1 tile 12 17
+1 click
+3 pointer 960 540
+20 button IrrigatorButton
+1 key R
+15 button IrrigatorButton
+1 tile 11 9
+1 click
+3 button IrrigatorButton
+1 tile 19 13
+1 click
+3 button IrrigatorButton
+1 tile 18 18
+1 click
+3 pointer 960 540
", 490);

            Assert.Contains("errors=0 exceptions=0", summary);
            Assert.Contains("buildings=Irrigator:3,ToxinScrubber:4,Turbine:1", summary);
            var tutorial = TutorialController.Instance;
            Assert.Equal(9, tutorial.Step);
            Assert.Equal("Open the handbook to read about buildings, animals and regions.", GameObject.Find("UI/TutorialPanel/Panel/Text").GetComponent<TMP_Text>().text);
            var profile = CampaignStateManager.Instance.PlayerProfileState;
            Assert.False(profile.HasShownHintFor(Model.Type.ToxinScrubber)); // the tutorial's placements count for no hint

            // Tab opens the book on its front spread; the buildings' tab, on the book's tab holder, turns to that chapter, the
            // regions' tab to the index and the regions' chapter; Tab closes the book.
            Assert.Equal("errors=0", Play("0 key Tab\n", 15));
            Assert.IsType<HandbookInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.Equal(new[] { "Welcome", "WelcomeNext" }, OpenPages().OrderBy(n => n));
            Assert.Equal("errors=0", Play("0 button HandbookSpawner/Handbook(Clone)/Book/Tabs/BuildingsTab(Clone)\n", 10));
            Assert.Equal(2, HandbookHandler.Instance.GetComponentInChildren<ChapterPageRight>().chapterNumber);
            Assert.DoesNotContain("WelcomeNext", OpenPages());
            Assert.Equal("errors=0", Play("0 button HandbookSpawner/Handbook(Clone)/Book/Tabs/RegionsTab(Clone)\n", 10));
            // The turned spread lies over a page of the last one.
            Assert.Contains("Index", OpenPages());
            Assert.Contains("4 Chapter Heading R", OpenPages());
            Assert.DoesNotContain("WelcomeNext", OpenPages());
            var index = GameObject.Find("Index/IndexText").GetComponent<TMP_Text>().text;
            Assert.Contains("Regions", index);
            Assert.Contains("Toxin Scrubber", index);
            Assert.Equal("errors=0", Play("0 key Tab\n", 10));
            Assert.IsType<TutorialInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.False(HandbookHandler.Instance.HandbookActive);

            // Step 9 by OK; step 10 asks for greenery.
            Assert.Equal("errors=0", Play("0 button UI/TutorialPanel/Panel/OkButton\n", 30));
            Assert.Equal(10, tutorial.Step);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").hasUnlockedHandbook);

            // Its goal, tier 1 at 0.299: the player greens the quarter with five more turbines, each with four scrubbers,
            // and seven irrigators (one turned twice, the last three after panning down and left), and the tutorial ends.
            Assert.Equal("errors=0", Play("+30 pointer 960 540\n" + Cluster(24, 20) + Cluster(20, 5) + Cluster(6, 20)
                + Irrigator(26, 16) + Irrigator(22, 8) + Irrigator(8, 16) + Cluster(14, 29) + Irrigator(12, 24)
                + "+5 button IrrigatorButton\n+1 key R\n+3 key R\n+3 tile 19 23\n+1 click\n" + Drop
                + "+5 hold S 12\n+5 hold A 8\n" + Cluster(6, 5) + Irrigator(1, 1) + Irrigator(12, 3), 600));
            Assert.True(GameController.Instance.GameState.progressionState.Tier1Progress >= 0.299f);
            Assert.False(tutorial.TutorialInProgress);
            Assert.IsType<DefaultInteractionMode>(GameController.Instance.CurrentInteractionMode);
            Assert.True(CampaignStateManager.Instance.LoadPlayerProfile("0").hasPlayedTutorial);
        }
    }
}
