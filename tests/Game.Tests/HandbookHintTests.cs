using Controller;
using Global;
using Model;
using Model.State;
using UnityEngine;
using View.Handlers;
using Xunit;

namespace Game.Tests
{
    /// <summary>HintHandler: a building's handbook hint once per profile after enough placements, at most every 15 s.</summary>
    public class HandbookHintTests : EngineTest
    {
        readonly CampaignStateManager _campaign;
        readonly TutorialController _tutorial;
        readonly HintHandler _hints;

        public HandbookHintTests()
        {
            BootWiring.BootObjects();
            _campaign = CampaignStateManager.Instance;
            _campaign.CreateAndAssignNewProfile("0");
            _campaign.GameState = new GameState(Mission.TemperateRiver, null);
            _campaign.PlayerProfileState.difficultyState.enableHints = true;
            BootWiring.Strings("Ui.Hello\tHello\n");
            // The scene's tutorial controller, idle (it stays asleep, so no tutorial runs).
            var tutorial = new GameObject("Tutorial");
            tutorial.SetActive(false);
            _tutorial = tutorial.AddComponent<TutorialController>();
            _hints = new GameObject("Hints").AddComponent<HintHandler>();
        }

        public override void Dispose()
        {
            TutorialControllerAnimals.AnimalTutorialInProgress = false;
            base.Dispose();
        }

        bool Place(Type type)
        {
            _hints.UpdateBuildingPlacementCount(type);
            _hints.TryShowHintMessage(type);
            return _campaign.PlayerProfileState.HasShownHintFor(type);
        }

        [Fact]
        public void TheHintShowsOnTheSecondPlacementAndIsRememberedByTheProfile()
        {
            Assert.False(Place(Type.Turbine));
            Assert.True(Place(Type.Turbine));

            Assert.True(_campaign.LoadPlayerProfile("0").HasShownHintFor(Type.Turbine));
            Assert.False(_campaign.PlayerProfileState.HasShownHintFor(Type.Irrigator));
        }

        [Fact]
        public void PlacementsDuringATutorialDoNotCount()
        {
            _tutorial.TutorialInProgress = true;
            Place(Type.Turbine);
            Place(Type.Turbine);
            _tutorial.TutorialInProgress = false;
            TutorialControllerAnimals.AnimalTutorialInProgress = true;
            Assert.False(Place(Type.Turbine));
            TutorialControllerAnimals.AnimalTutorialInProgress = false;

            Assert.False(Place(Type.Turbine));
            Assert.True(Place(Type.Turbine));
        }

        [Fact]
        public void AtMostOneHintEveryFifteenSeconds()
        {
            Place(Type.Turbine);
            Assert.True(Place(Type.Turbine));
            Place(Type.Irrigator);
            Assert.False(Place(Type.Irrigator));

            Frames(14, 1f);
            _hints.TryShowHintMessage(Type.Irrigator);
            Assert.False(_campaign.PlayerProfileState.HasShownHintFor(Type.Irrigator));
            Frames(2, 1f);
            _hints.TryShowHintMessage(Type.Irrigator);

            Assert.True(_campaign.PlayerProfileState.HasShownHintFor(Type.Irrigator));
        }

        [Fact]
        public void NoHintsWhenTheDifficultyTurnsThemOff()
        {
            _campaign.PlayerProfileState.difficultyState.enableHints = false;
            Place(Type.Turbine);
            Place(Type.Turbine);

            Assert.False(Place(Type.Turbine));
        }
    }
}
