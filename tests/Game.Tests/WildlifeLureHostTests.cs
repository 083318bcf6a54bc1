using System.IO;
using System.Linq;
using Global;
using Model;
using View.Handlers;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lure from the host's start: on the city at tier 3 (by the cheats) the observatory is placed, the animal
    /// panel opens the goal pop-up (its first animal chosen), Scan takes the lure, and a click on a patch of greenery
    /// spawns that animal's herd there, records the guess and discovers the animal; its animals come and idle on its territory.</summary>
    public class WildlifeLureHostTests : EngineTest
    {
        // A new profile; on the city, cheats on, tiers 2 and 3 (each opens the handbook, Escape closes it), the greenery
        // restored (right Shift+G), the tier-3 tab.
        internal const string CityAtTier3 = @"wait MainMenu
+1 button ProfileSelect/Slots/0
+1 button ProfileSelect/Slots/0
wait Main
+20 hold RightShift 14
+0 hold T 7
+0 hold N 7
+20 hold RightShift 2
+1 key Digit2
+40 key Escape
+100 hold RightShift 2
+1 key Digit3
+40 key Escape
+100 hold RightShift 2
+1 key G
+100 key Digit3
";

        // The view panned (A, W) over the greenery in the north-west.
        const string Script = CityAtTier3 + @"+10 hold A 40
+0 hold W 20
+50 button AnimalObservatoryButton
+3 tile 16 60
+3 click
+30 button AnimalDisplayPanel
+5 button ScanButton
+10 tile 12 60
+10 click
";

        [Fact]
        public void OnTheCityAtTier3TheLureSpawnsTheChosenAnimalsHerdWhereItsRequirementsAreMet()
        {
            // Once the profile is chosen, Play on the city.
            var summary = RunAndPlay(Script, 1400, "MainMenu", 30, Mission.CoastalCity);

            Assert.Contains("mission=CoastalCity tier=3", summary);
            Assert.Contains("AnimalObservatory:1", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
            var herd = Assert.Single(AnimalsHandler.Instance.Herds);
            Assert.Equal(AnimalType.RedFox, herd.AnimalTypeType);
            Assert.Equal("RedFox herd at (12,60)", herd.name);
            var campaign = CampaignStateManager.Instance;
            Assert.True(campaign.PlayerProfileState.metaProgressState.AnimalDiscovered(AnimalType.RedFox));
            var guess = campaign.GameState.animalGuessesState.GetPastGuessesForAnimal(AnimalType.RedFox).First();
            Assert.Equal(new Vector2Int(12, 60), guess.coords);
            Assert.True(guess.AllCorrect());

            // Its animals come one every half second up to the herd's size, on its territory (the fox's tiles around its
            // home), idling as the fox's land behaviours say.
            Frames(60, 0.05f);
            var config = herd.animalConfig;
            Assert.InRange(herd.animals.Count, 2, config.herdSize.Max);
            Assert.All(herd.Territory, t => Assert.Contains(t.type, config.walkableTypes));
            Assert.Contains(herd.homeTile, herd.Territory);
            var idle = config.behaviourLists.behaviourLists[View.Animals.BehaviourMode.Land].idle;
            Assert.All(herd.animals, a => Assert.Same(idle, a.behaviourController.CurrentBehaviour));
        }
    }
}
