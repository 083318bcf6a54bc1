using System.IO;
using System.Linq;
using Controller;
using Global;
using UnityEngine;
using View.UiHelpers.AnimalInterface;
using Xunit;

namespace Game.Tests
{
    /// <summary>The animals a player reaches on the first mission (host/play/animals.txt): the animal tutorial ended with
    /// its OK, the groups' notifications closed and one followed with "go to", the HUD's dock opened with its toggle, a
    /// group relocated and another dismissed through the dock's buttons, the dock closed; every press taken.</summary>
    public class AnimalDockHostTests : EngineTest
    {
        [Fact]
        public void APlayerEndsTheAnimalTutorialAnswersTheNotificationsAndRelocatesAndDismissesGroupsFromTheDock()
        {
            var input = Path.Combine(Repository(), "host", "play", "animals.txt");
            var summary = Logged(() => Host.Program.Run("--input", input, "--frames", "2600", "--dt", "0.05", "--data", DataPath), out var log);
            var lines = log.Split('\n');
            Assert.EndsWith("errors=0 exceptions=0", summary);
            Assert.DoesNotContain(lines, l => l.Contains(" reaches ") || l.Contains("no shown"));

            // The tutorial's OK ended it, and the profile keeps it played.
            Assert.False(TutorialControllerAnimals.AnimalTutorialInProgress);
            Assert.True(CampaignStateManager.Instance.PlayerProfileState.hasPlayedAnimalTutorialGoal);
            // Two notifications closed, one followed.
            Assert.Equal(2, lines.Count(l => l.StartsWith("Close animal notifications")));
            Assert.Single(lines, l => l.StartsWith("Goto animal group"));
            // Relocate moved a group (the ability used once); dismiss's Yes took another away.
            Assert.Equal(1, CampaignStateManager.Instance.GameState.buildingUnlocksAuxState.GetAbilityUseCount(Model.Power.MoveAnimalGroup));
            Assert.Single(lines, l => l.Contains(" relocating to "));
            Assert.Single(lines, l => l.StartsWith("Despawning animal group"));
            // The toggle closed the dock: its content is shrunk out of the pointer's reach.
            var dock = AnimalNeedsDock.Instance;
            Assert.True(dock.Collapsed);
            Assert.Equal(Vector3.zero, dock.transform.Find("Content").localScale);
        }
    }
}
