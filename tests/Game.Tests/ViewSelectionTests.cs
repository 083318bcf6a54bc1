using System;
using System.Linq;
using System.Reflection;
using Controller;
using Controller.Map;
using Lib;
using Model.Buildings;
using Model.Buildings.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using View.Handlers;
using View.Handlers.Selection;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Placing a building from the build bar: UIHandler.PressBuildingButton → SelectionHandler (mouse) → GameController.</summary>
    public class ViewSelectionTests : ViewTest
    {
        static readonly Vector2 At = new Vector2(300, 200);
        GameObject m_Button;

        /// <summary>
        /// Main with the placement side wired: the highlight pieces, the preview handler, an event system, the
        /// controllers a placement reaches (tutorial, hints, music, ending screen, animals; idle), and the HUD's parts in their plainest form (kept under an inactive holder: nothing of the HUD itself runs,
        /// UIHandler only wakes). The build bar holds one button for <paramref name="type"/>, wired as the scene wires it.
        /// </summary>
        GameController Placement(Type type)
        {
            BuildingPrefab(type);
            var game = Live(MapScene.Grid(Type.Soil));
            Highlights();
            MapScene.Add<TutorialController>(active: false);
            MapScene.Add<HintHandler>();
            MapScene.Add<View.Audio.MusicController>(active: false); // placing asks it for the next track
            MapScene.Add<EndingScreenHandler>(e => e.appreciate = new GameObject("Appreciate").AddComponent<View.UiHelpers.Appreciate>(), active: false);
            // The animal controller (not under test) as its Start leaves it on a map without animals.
            MapScene.Add<AnimalController>(a => MapScene.Set(a, "_relevantAnimalTypes", new System.Collections.Generic.List<Model.AnimalType>()), active: false);
            MapScene.Add<EventSystem>();
            MapScene.Add<PreviewHandler>();
            BootWiring.Strings("Ui.Hello\tHello\n");
            MapScene.Set(SelectionHandler.Instance, "tileHighlight", new GameObject("TileHighlight"));
            var ui = UIHandler.Instance;
            var parts = new GameObject("HudParts");
            parts.SetActive(false);
            Fill(ui, parts.transform, 0);
            Fill(ProgressionInterfaceHandler.Instance, parts.transform, 1); // its canvas (hidden here) gates the hover tooltips
            // The progress rings that UIHandler.Start builds (its Start, which lays out the whole HUD, does not run here).
            foreach (var ring in new[] { "tier1ProgressUI", "tier2ProgressUI", "tier3ProgressUI" })
                BootWiring.Get<View.UiHelpers.ProgressUIs.IProgressionUI>(ui, ring).Create(game.GameState.progressionState);
            // The hover popup is hidden on every placement frame; it wakes with its tweener.
            var popup = new GameObject("HoverPopup");
            popup.SetActive(false);
            popup.AddComponent<Utils.UiAnimation.UiTweener>();
            ui.hoverPopup = popup.AddComponent<View.UiHelpers.HoverPopup>();
            popup.SetActive(true);
            ui.enabled = false; // its own Update draws the HUD, not under test
            ui.gameObject.SetActive(true);
            m_Button = new GameObject("BuildButton");
            m_Button.AddComponent<TypeComponent>().type = type;
            m_Button.AddComponent<Button>().onClick.AddListener(() => ui.PressBuildingButton(m_Button));
            Frames(25, 0.1f); // past the input lock
            return game;
        }

        /// <summary>Gives each empty serialized field of a HUD object a blank part (a child of <paramref name="parts"/>),
        /// and the same for the plain serializable objects it holds.</summary>
        static void Fill(object target, Transform parts, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly == typeof(GameController).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var value = f.GetValue(target);
                    var type = f.FieldType;
                    if (value is UnityEngine.Object o && o) continue;
                    if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                    {
                        var go = new GameObject(f.Name);
                        go.transform.SetParent(parts, false);
                        f.SetValue(target, type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : (object)go.AddComponent(type));
                        if (f.GetValue(target) is Graphic graphic) graphic.material = new Material((Shader)null);
                        else if (depth == 0 && f.GetValue(target) is Component part) Fill(part, parts, depth + 1);
                    }
                    else if (value != null && depth < 2 && type.IsClass && type.Assembly == typeof(GameController).Assembly && !typeof(Delegate).IsAssignableFrom(type))
                        Fill(value, parts, depth + 1);
                }
        }

        static SelectionHandler Selection => SelectionHandler.Instance;

        static void Click(MouseButton button = MouseButton.Left)
        {
            Mouse.SetPosition(At);
            Mouse.SetButton(button, true);
            Frames(1, 0.1f);
            Mouse.SetButton(button, false);
            Frames(1, 0.1f);
        }

        [Fact]
        public void ABuildingFollowsThePointerAndAClickOnAnAllowedTilePlacesIt()
        {
            var game = Placement(Type.Turbine);
            var map = game.GameState.mapState;
            map.GetTile(30, 30).type = Type.Rock;
            int currency = game.GameState.currency;

            UIHandler.Instance.PressBuildingButton(m_Button);
            Assert.Equal(Type.Turbine, Selection.CurrentlySelectedBuilding.type);
            Assert.True(m_Cached.childCount > 0); // the allowed tiles are outlined

            Selection.DebugSelectTileAt(new Vector2Int(30, 30));
            Frames(1, 0.1f);
            Assert.Equal((30, 30), (Selection.CurrentlySelectedBuilding.X, Selection.CurrentlySelectedBuilding.Z));
            Assert.False(Selection.BuildingAllowedOnTile);
            Click();
            Assert.Equal(Type.Rock, map.GetTile(30, 30).type); // refused
            Assert.NotNull(Selection.CurrentlySelectedBuilding);

            Selection.DebugSelectTileAt(new Vector2Int(10, 10));
            Frames(1, 0.1f);
            Assert.True(Selection.BuildingAllowedOnTile);
            var held = Selection.CurrentlySelectedBuilding;
            Click();

            Assert.Null(Selection.CurrentlySelectedBuilding);
            Assert.Equal(Type.Turbine, map.GetTile(10, 10).type);
            Assert.Same(held, MapController.Instance.GetGameplayTile(10, 10).Building);
            Assert.Equal(currency - 50, game.GameState.currency);
            Assert.False(PreviewHandler.Instance.HasAvailableTiles);
            AssertNoExceptionsFrom("Selection");
        }

        [Fact]
        public void TheRotateKeyTurnsTheHeldBuildingAndARightClickDropsIt()
        {
            var game = Placement(Type.Irrigator);
            int currency = game.GameState.currency;
            UIHandler.Instance.PressBuildingButton(m_Button);
            Selection.DebugSelectTileAt(new Vector2Int(10, 10));
            Frames(1, 0.1f);
            var held = Selection.CurrentlySelectedBuilding;
            var rotatable = (IRotatable)held.UnderlyingBuilding;
            int rotation = rotatable.GetRotation();

            Keyboard.current.SetKey(Key.R, true);
            Frames(1, 0.1f);
            Keyboard.current.SetKey(Key.R, false);
            Frames(1, 0.1f);
            Assert.NotEqual(rotation, rotatable.GetRotation());

            Click(MouseButton.Right);
            Assert.Null(Selection.CurrentlySelectedBuilding);
            Assert.False(held); // the preview object is gone
            Assert.Equal(Type.Soil, game.GameState.mapState.GetTile(10, 10).type);
            Assert.Equal(currency, game.GameState.currency);
            Assert.Equal(0, m_Cached.childCount);
            AssertNoExceptionsFrom("Selection");
        }

        [Fact]
        public void HoldingTheMultipleKeyTakesUpTheSameBuildingAgainInItsRotation()
        {
            var game = Placement(Type.Irrigator);
            UIHandler.Instance.PressBuildingButton(m_Button);
            Selection.DebugSelectTileAt(new Vector2Int(10, 10));
            Frames(1, 0.1f);
            Selection.RotateCurrentBuilding(RotateBuildingDirection.Forward);
            int rotation = ((IRotatable)Selection.CurrentlySelectedBuilding.UnderlyingBuilding).GetRotation();

            Keyboard.current.SetKey(Key.LeftShift, true);
            Click();

            Assert.Equal(Type.Irrigator, game.GameState.mapState.GetTile(10, 10).type);
            var again = Selection.CurrentlySelectedBuilding;
            Assert.NotNull(again);
            Assert.Equal(Type.Irrigator, again.type);
            Assert.Equal(rotation, ((IRotatable)again.UnderlyingBuilding).GetRotation());
            AssertNoExceptionsFrom("Selection");
        }

        [Fact]
        public void RestingOnAnAllowedTilePreviewsTheCommandOnACopyOfTheState()
        {
            var game = Placement(Type.Irrigator);
            int currency = game.GameState.currency;
            UIHandler.Instance.PressBuildingButton(m_Button);
            Selection.DebugSelectTileAt(new Vector2Int(20, 20));
            Frames(3, 0.1f); // the preview waits until the pointer has rested on the tile

            var preview = new Model.Commands.Command(Type.Irrigator.CreateBuilding(20, 20), false);
            Assert.Equal((currency + preview.currencyDelta).ToString("0000"), UIHandler.Instance.currencyText.text);
            Assert.Equal(currency, game.GameState.currency);
            Assert.Equal(Type.Soil, game.GameState.mapState.GetTile(22, 20).type); // only the copy was changed
            Assert.True(m_NonCached.childCount > 9); // beyond the 2x2 footprint's 9 corners: the tiles it would change

            Selection.DebugSelectTileAt(new Vector2Int(40, 40));
            Frames(1, 0.01f); // moving on takes the preview down at once, and 0.03 s later puts up the new tile's
            Assert.Equal(currency.ToString("0000"), UIHandler.Instance.currencyText.text);
            Assert.Equal(9, m_NonCached.childCount); // the footprint only
            Frames(3, 0.01f);
            Assert.True(m_NonCached.childCount > 9);
            AssertNoExceptionsFrom("Preview");
            AssertNoExceptionsFrom("UIHandler.ShowProjectedProgress");
        }
    }
}
