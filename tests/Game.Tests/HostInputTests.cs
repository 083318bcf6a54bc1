using System.IO;
using System.Linq;
using Controller.Map;
using UnityEngine;
using UnityEngine.InputSystem;
using View.Handlers;
using View.Handlers.Selection;
using Xunit;

namespace Game.Tests
{
    /// <summary>The host's input file from its start: menu buttons and keys lead into the first mission, then the
    /// pointer over a map tile makes it the selected tile through the camera's ray, before and after a pan; a button press
    /// reaches only a shown button, a drag only an unlocked slider; the pointer over a build-bar button shows its pop-up, over
    /// a locked one its unlock hint.</summary>
    public class HostInputTests : EngineTest
    {
        public override void Dispose()
        {
            Keyboard.current.SetKey(Key.W, false);
            base.Dispose();
        }

        string Run(string input, int frames)
        {
            var file = Path.Combine(DataPath, "input.txt");
            File.WriteAllText(file, input);
            return Host.Program.Run("--input", file, "--frames", frames.ToString(), "--dt", "0.05", "--data", DataPath);
        }

        [Fact]
        public void ThePointerOverATileSelectsThatTileFromTheStartingViewAndAfterAPan()
        {
            var summary = Run(NewGameWithoutTutorials + "+20 tile 20 24\n", 420);

            Assert.Contains("scene=Main", summary);
            Assert.Contains("mission=TemperateRiver tier=1", summary);
            Assert.Contains("unlocked=TemperateRiver", summary);
            var selection = SelectionHandler.Instance;
            Assert.Same(MapController.Instance.GetGameplayTile(20, 24), selection.SelectedTile);

            // The ray enters the tile's top, then its neighbours' sides below: Raycast gives the nearest hit, on the
            // tile's surface; the mask and the distance are kept.
            var ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            Assert.True(Physics.RaycastAll(ray, 100f, LayerMasks.Gameplay).Length > 1);
            Assert.True(Physics.Raycast(ray, out var hit, 100f, LayerMasks.Gameplay));
            Assert.Same(selection.SelectedTile.TileCollider, hit.transform);
            Assert.Equal(selection.SelectedTile.GetSurfacePosition().y, hit.point.y, 3);
            Assert.False(Physics.Raycast(ray, out _, 100f, LayerMasks.Highlight));
            Assert.False(Physics.Raycast(ray, out _, hit.distance - 0.1f, LayerMasks.Gameplay));

            // Holding the pan key moves the view up the map's diagonal; the pointer then goes over another tile.
            var pivot = CameraController.Instance.pivot.position;
            Keyboard.current.SetKey(Key.W, true);
            Frames(60);
            Keyboard.current.SetKey(Key.W, false);
            Frames(30);
            Assert.True(CameraController.Instance.pivot.position.x > pivot.x + 5f);
            Mouse.current.SetPosition(Host.InputScript.TileOnScreen(27, 29));
            Frames(2);
            Assert.Same(MapController.Instance.GetGameplayTile(27, 29), selection.SelectedTile);
        }

        [Fact]
        public void AButtonTheGameHidTakesNoPressTheUndoButtonAfterAnUndo()
        {
            // A turbine and a scrubber placed, the undo button takes the scrubber back and hides; a second press at its
            // place reaches nothing (the game has no move left to undo).
            var summary = Run(NewGameWithoutTutorials + "+20 button TurbineButton\n+3 tile 20 20\n+3 click\n+20 button ToxinScrubberButton\n" +
                              "+3 tile 22 20\n+3 click\n+20 button UndoButton\n+20 button UndoButton\n", 520);

            Assert.Contains("currency=950 buildings=Turbine:1 ", summary);
            Assert.EndsWith("errors=0 exceptions=0", summary);
        }

        [Fact]
        public void AClickWithThePointerOverATileOffTheScreenPlacesNothing()
        {
            // The turbine held, the pointer over the map's far corner, beyond the screen's edge: the click reaches nothing.
            var summary = Logged(() => Run(NewGameWithoutTutorials + "+20 button TurbineButton\n+3 tile 60 60\n+3 click\n", 420), out var log);

            Assert.Contains("currency=1000 buildings= ", summary);
            Assert.Contains("input line 16: tile 60 60 is off the screen", log);
            Assert.Contains("input line 17: the click at", log);
        }

        [Fact]
        public void ALockedSliderTakesNoDragAndALockedBuildBarButtonsHintIsLogged()
        {
            // A new profile's settings open with Normal, which sets the starting currency to 1000 and locks its slider
            // though its tab was hidden: the drag to 300 is refused; so it is with Normal chosen from the dropdown. Custom,
            // chosen again, unlocks it and keeps Normal's 1000, with which the game starts. On the weather tab
            // the pointer over the flash freezer's button, locked, shows its unlock hint in the hover pop-up; the log prints it.
            const string difficulty = "Settings/gameplaySettingsPanel/Difficulty/Dropdown";
            const string currency = "Settings/gameplaySettingsPanel/SliderSetting(Clone)/Slider";
            var summary = Logged(() => Run("wait MainMenu\n+1 button ProfileSelect/Slots/0\n+1 button ProfileSelect/Slots/0\n+1 button MainMenu/settingsButton\n" +
                          $"+1 button Settings/tabsPanel/Tab(Clone)[1]\n+1 slide {currency} 300\n+1 choose {difficulty} 0\n" +
                          $"+1 choose {difficulty} 1\n+1 slide {currency} 300\n+1 choose {difficulty} 0\n" +
                          "+1 toggle Settings/gameplaySettingsPanel/ToggleSetting(Clone)[2]/Toggle\n+1 button Settings/acceptButton\n" +
                          "+1 button MainMenu/newGameButton\nwait Main\n+50 key Escape\n+110 pointer 100 540\n+0 click\n" +
                          "+30 button WeatherTab\n+10 pointer 960 60\n", 400), out var log);

            Assert.Contains(" currency=1000 ", summary);
            Assert.Contains("input line 6: the drag", log);
            Assert.Contains("input line 9: the drag", log);
            var hint = Object.FindObjectsOfType<View.Buildings.BuildingButtonUnlockConditionBlocker>(true)
                .Single(b => b.transform.parent.name == "FlashFreezerButton").UnlockCondition.GetUnlockHoverText();
            Assert.Contains($"the hover pop-up shows \"{hint}\"", log);
        }

        [Fact]
        public void ThePointerOverABuildBarButtonShowsThatBuildingsPopUpAndMovingOffHidesIt()
        {
            Run(NewGameWithoutTutorials, 400);
            var popup = UIHandler.Instance.infoPopup;
            var corners = new Vector3[4];
            ((RectTransform)GameObject.Find("TurbineButton").transform).GetWorldCorners(corners);
            var over = (corners[0] + corners[2]) / 2f;

            Mouse.current.SetPosition(over);
            Frames(30);
            Assert.False(popup.uiTweener.IsHidden);
            Assert.Equal(Controller.StringsController.Instance.GetStringOrDefault("Building.Turbine.Name"),
                popup.transform.Find("buildingName").GetComponent<TMPro.TMP_Text>().text);
            Mouse.current.SetPosition(new Vector2(960f, 540f));
            Frames(5);
            Assert.True(popup.uiTweener.IsHidden);
        }
    }
}
