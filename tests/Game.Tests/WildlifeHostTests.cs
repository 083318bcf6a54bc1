using System.Collections.Generic;
using System.IO;
using System.Linq;
using Controller;
using Global;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using View.Handlers.Selection;
using View.UiHelpers.AnimalInterface;
using Xunit;

namespace Game.Tests
{
    /// <summary>Wildlife from the host's start: on the first mission, once the cheat restores the greenery and the rivers,
    /// groups of the mission's animals spawn, show on the map and in the HUD's dock, their happiness moves to what their
    /// territory's needs give, the dock's toggle opens and closes it, and a click on one of the animals opens the group's panel; with the observatory placed at tier
    /// 3, the panel's relocate button and a click on a tile move the group there.</summary>
    public class WildlifeHostTests : EngineTest
    {
        // A new profile with Custom and tutorials off, at 60 frames a second: the handbook the game opens closed, the view
        // panned to the map's near corner.
        const string Opening = "wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/settingsButton\n" +
                               "+10 button Settings/tabsPanel/Tab(Clone)[1]\n+10 choose Settings/gameplaySettingsPanel/Difficulty/Dropdown 0\n" +
                               "+10 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[2]/Toggle\n" +
                               "+10 button Settings/acceptButton\n+10 button MainMenu/newGameButton\nwait Main\n+150 key Escape\n+1 hold S 118\n+107 hold D 11\n+302 pointer 960 540\n";
        const string Greenery = "+30 hold RightShift 10\n+0 hold T 5\n+0 hold N 5\n+30 hold RightShift 5\n+1 key G\n" + // cheats on, then right Shift+G
                                "+900 key Escape\n"; // closes the handbook that tier 2 opens
        const string Observatory = "+1500 hold RightShift 5\n+1 key Digit3\n+900 key Escape\n+60 key Digit3\n" + // tier 3 by its cheat, its tab
                                   "+5 button AnimalObservatoryButton\n+3 tile 16 8\n+10 click\n+10 click right\n";

        public override void Dispose()
        {
            Mouse.current.SetButton(MouseButton.Left, false);
            base.Dispose();
        }

        static void Click(MouseButton button)
        {
            Mouse.current.SetButton(button, true);
            Frames(1);
            Mouse.current.SetButton(button, false);
            Frames(2);
        }

        /// <summary>A player's click on a button: the pointer at its place, where the event system's hit test finds it in front.</summary>
        static void Press(Button button)
        {
            var corners = new Vector3[4];
            ((RectTransform)button.transform).GetWorldCorners(corners);
            var point = (Vector2)(corners[0] + corners[2]) / 2f;
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point }, hits);
            Assert.True(hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Button>() == button, $"{button.name} is not in front at {point}");
            Mouse.current.SetPosition(point);
            Frames(1);
            button.OnPointerClick(new PointerEventData(EventSystem.current) { position = point });
        }

        [Fact]
        public void OnTheFirstMissionGroupsSpawnOnceTheirNeedsAreMetAndAClickOnOneOpensItsPanel()
        {
            var input = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(input, Opening + Greenery + Observatory);
            var summary = Host.Program.Run("--input", input, "--frames", "4700", "--data", DataPath);
            // The summary shows the groups by type and happiness.
            Assert.Contains("animals=Deer/Adequate:1,Goose/Adequate:1,Trout/Adequate:1 ", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);

            var state = CampaignStateManager.Instance.GameState;
            var group = state.animalState.GetGroups().First();
            Assert.Contains(group.type, state.MissionData.animalsPresent.Keys);
            var view = AnimalController.Instance.GetViewAnimalGroup(group);
            Assert.NotEmpty(view.Animals);
            Assert.Contains(AnimalNeedsDock.Instance.GetComponentsInChildren<AnimalGroupButton>(), b => b.TargetAnimalGroup == view);

            // Happiness moves towards what the needs over the territory give, at its data's speed at most (seen on the group
            // furthest from it, the last to come).
            var moving = state.animalState.GetGroups().OrderBy(g => Mathf.Abs(g.GetTargetHappiness() - g.GetCurrentHappiness())).Last();
            float target = moving.Data.CalculateNeedsAndHappiness(moving.GetTerritory().ToHashSet(), null, out _);
            Assert.Equal(target, moving.GetTargetHappiness(), 3);
            float before = moving.GetCurrentHappiness();
            Assert.True(Mathf.Abs(target - before) > 0.03f);
            Frames(180);
            float moved = moving.GetCurrentHappiness() - before;
            Assert.Equal(Mathf.Sign(moving.GetTargetHappiness() - before), Mathf.Sign(moved));
            Assert.InRange(Mathf.Abs(moved), 0.001f, moving.Data.happinessUpdateSpeed * 3.5f);

            // The dock's toggle opens it; its button shows its panel and brings the view to it; a right click lets it go, and
            // the toggle closes the dock.
            var dock = AnimalNeedsDock.Instance;
            var panel = dock.GetComponentInChildren<AnimalGroupPanel>(true);
            var toggle = dock.transform.Find("CloseButtonHolder/ToggleButton").GetComponent<Button>();
            Press(toggle);
            Frames(30);
            Press(dock.GetComponentsInChildren<AnimalGroupButton>().First(b => b.TargetAnimalGroup == view).GetComponent<Button>());
            Frames(60);
            Assert.Same(view, SelectionHandler.Instance.CurrentlySelectedAnimalGroup);
            Assert.Same(view, panel.TargetGroup);
            Click(MouseButton.Right);
            Assert.Null(SelectionHandler.Instance.CurrentlySelectedAnimalGroup);
            Press(toggle);
            Frames(30);
            Assert.True(dock.Collapsed);

            // The pointer over one of its animals on the map (one no pop-up covers), then a click: the group is chosen again.
            Mouse.current.SetPosition(view.Animals.Select(a => (Vector2)Camera.main.WorldToScreenPoint(a.animalModel.position)).First(p => !SelectionHandler.Instance.IsOverUI(p)));
            Frames(2);
            Click(MouseButton.Left);
            Assert.Same(view, SelectionHandler.Instance.CurrentlySelectedAnimalGroup);
            Assert.True(dock.Expanded);
            Assert.Same(view, panel.TargetGroup);

            // Relocate, then the pointer over a tile the group may move to (its line shows green) and a click.
            Frames(30);
            Press(dock.relocateButton);
            Frames(2);
            var move = (Model.Abilities.MoveAnimalGroup)SelectionHandler.Instance.CurrentlySelectedAbility;
            var home = group.TerritoryCenterInt;
            var destination = Controller.Map.MapController.Instance.GetAllGameplayTiles().Where(t => (new Vector2Int(t.X, t.Z) - home).magnitude > 12)
                .First(t =>
                {
                    Mouse.current.SetPosition(Camera.main.WorldToScreenPoint(t.GetSurfacePosition()));
                    Frames(1);
                    return move.TargetTile == t && move.IsCurrentTargetValid();
                });
            Click(MouseButton.Left);
            Frames(30);
            Assert.Equal(1, state.buildingUnlocksAuxState.GetAbilityUseCount(Model.Power.MoveAnimalGroup));
            Assert.True((group.TerritoryCenterInt - new Vector2Int(destination.X, destination.Z)).magnitude < 4);
        }
    }
}
