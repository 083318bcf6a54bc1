using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The main menu's profile slots from the host's start show what each save holds: an unreadable profile as an
    /// error, a missing one as a new profile, one just made by its name.</summary>
    public class ProfileSlotTests : EngineTest
    {
        static bool Shown(string part) => GameObject.Find("ProfileSelect").transform.Find("Slots/" + part).gameObject.activeSelf;

        [Fact]
        public void EachSlotShowsWhatItsSaveHolds()
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "0"));
            File.WriteAllText(Path.Combine(DataPath, "0", "profile.settings"), "not a profile");
            var input = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(input, "wait MainMenu\n+1 button ProfileSelect/Slots/2\n"); // an empty slot makes a profile

            Host.Program.Run("--input", input, "--frames", "25", "--dt", "0.5", "--data", DataPath);

            Assert.True(Shown("0/errorSlot"));
            Assert.False(Shown("0/newSlot"));
            Assert.True(Shown("1/newSlot"));
            Assert.True(Shown("2/existingSlot"));
            Assert.Equal("Profile 2", GameObject.Find("ProfileSelect").transform.Find("Slots/2/existingSlotName").GetComponent<TMPro.TextMeshProUGUI>().text);
        }
    }
}
