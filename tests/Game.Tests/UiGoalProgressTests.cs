using System.Collections.Generic;
using Controller;
using Model;
using Model.Commands;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using View.Handlers;
using View.UiHelpers.ProgressUIs;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>The first goal's progress bar: icons for what is still dirty, a bar that climbs toward the cleanup
    /// progress at a limited pace, and the preview of a planned move.</summary>
    public class UiGoalProgressTests : EngineTest
    {
        static readonly System.Reflection.FieldInfo s_Icons = typeof(Framework.ScriptableObjectSingleton<Data.UiPrefabObjectsHolder>)
            .GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

        public override void Dispose()
        {
            s_Icons.SetValue(null, null);
            base.Dispose();
        }

        [Fact]
        public void TheBarClimbsTowardTheCleanupAtATenthASecondAndPreviewsAMove()
        {
            // Soil, not wasteland: the goal icons are new objects given an Image, whose RectTransform the engine
            // stand-in does not make (see the report), so the map has nothing dirty to show an icon for.
            var tiles = MapScene.Grid(Type.Soil);
            var game = MapScene.MainScene(tiles);
            Frames(1);
            BootWiring.Strings("Ui.Hello\tHello\n");
            MapScene.Add<ColorHandler>();
            s_Icons.SetValue(null, MapScene.Deserialized(ScriptableObject.CreateInstance<Data.UiPrefabObjectsHolder>())); // no icons
            var ui = MapScene.Deserialized(new Tier1ProgressUI());
            var bar = new GameObject("Bar").AddComponent<Image>();
            bar.material = new Material((Shader)null);
            var percent = new GameObject("Percent").AddComponent<TextMeshProUGUI>();
            var icons = new GameObject("Icons").AddComponent<GridLayoutGroup>();
            MapScene.Set(ui, "tier1ProgressImage", bar);
            MapScene.Set(ui, "tier1ProgressPercent", percent);
            MapScene.Set(ui, "iconParent", icons.transform);

            ui.Create(game.GameState.progressionState);
            Assert.Equal(0, icons.transform.childCount);

            var deltas = new List<Delta>();
            for (int x = 0; x < 64; x++)
                for (int z = 0; z < 16; z++) // a quarter of the map: half the goal
                    deltas.Add(new Delta(game.GameState.mapState.GetTile(x, z), Type.Greenery));
            game.ExecuteCommand(new Command(deltas));
            float target = game.GameState.progressionState.Tier1Progress;
            Assert.True(target > 0.3f);

            for (int i = 0; i < 10; i++) { Frames(1, 0.2f); ui.Update(); } // 2 s
            Assert.Equal(0.2f, bar.material.GetFloat("_Progress"), 3);
            Assert.Equal("20<size=42>%</size>", percent.text);

            // A planned move previews its change on top of the bar as shown (the copy as UIHandler makes it).
            var planned = game.GameState.GetCopyOfState();
            var more = new List<Delta>();
            for (int x = 0; x < 64; x++) more.Add(new Delta(planned.mapState.GetTile(x, 40), Type.Greenery));
            planned.ProjectCommand(new Command(more));
            float change = planned.progressionState.Tier1Progress - target;
            Assert.True(change > 0.01f);
            ui.Project(planned);
            Assert.Equal(change, bar.material.GetFloat("_PreviewOffset"), 4);
            Assert.Equal(Mathf.FloorToInt((0.2f + change) * 100) + "<size=42>%</size>", percent.text);
            Assert.Equal(ColorHandler.Instance.projectionGreen, percent.color);
            Assert.Equal(target, game.GameState.progressionState.Tier1Progress); // the game itself is untouched

            for (int i = 0; i < 40; i++) { Frames(1, 0.2f); ui.Update(); }
            Assert.Equal(target, bar.material.GetFloat("_Progress"), 3); // stops at the progress itself
        }
    }
}
