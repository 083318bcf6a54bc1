using System.Collections.Generic;
using System.IO;
using Controller;
using Controller.Map;
using Model;
using Model.Buildings;
using Model.Commands;
using Model.State;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>Previews and the undo snapshot: both work on GameState.GetCopyOfState.</summary>
    public class ModelPreviewTests : EngineTest
    {
        [Fact]
        public void AProjectedCommandChangesOnlyTheCopy()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            Frames(1);
            var old = Type.Turbine.CreateBuilding(10, 10);
            game.ExecuteCommand(new Command(old, true));
            var live = game.GameState;

            // As UIHandler.ShowProjectedProgress does while the player hovers a building over the turbine.
            var preview = live.GetCopyOfState();
            preview.ProjectCommand(new Command(Type.Excavator.CreateBuilding(9, 9)));

            Assert.Equal(Type.Excavator, preview.mapState.GetTile(10, 10).type);
            Assert.True(preview.currency < live.currency);
            Assert.Equal(Type.Turbine, live.mapState.GetTile(10, 10).type);
            Assert.Equal(1000 - 50, live.currency);
            Assert.Contains(old, live.mapState.Buildings);
            Assert.Equal(Type.Wasteland, live.mapState.GetTile(9, 9).type);
        }

        [Fact]
        public void UndoRestoresTheStateBeforeTheLastPlayerCommandAndResyncsTheMap()
        {
            var game = MapScene.Live(MapScene.Grid(Type.Wasteland));
            var map = game.GameState.mapState;
            var deltas = new List<Delta>();
            for (int x = 10; x <= 12; x++)
                for (int z = 10; z <= 12; z++)
                    deltas.Add(new Delta(map.GetTile(x, z), Type.Greenery));
            // A player's terrain command, as the dredge power issues one.
            game.ExecuteCommand(new Command(deltas) { isPlayerCommand = true, currencyDelta = -20 });
            Frames(6, 0.1f);
            Assert.Equal(980, game.GameState.currency);
            Assert.Equal(Type.Greenery, MapController.Instance.GetGameplayTile(11, 11).type);
            // The simulation's own commands take no snapshot: undo goes back past them too.
            game.ExecuteCommand(new Command(new List<Delta> { new Delta(game.GameState.mapState.GetTile(30, 30), Type.Soil) }));

            game.UndoPreviousMove();

            var restored = game.GameState;
            Assert.NotSame(map, restored.mapState);
            Assert.Equal(1000, restored.currency);
            Assert.Equal(Type.Wasteland, restored.mapState.GetTile(11, 11).type);
            Assert.Equal(Type.Wasteland, restored.mapState.GetTile(30, 30).type);
            Assert.Equal(Type.Wasteland, MapController.Instance.GetGameplayTile(11, 11).type);
            Assert.True(File.Exists(Path.Combine(DataPath, "test", "Saves", "autosave.save")));
        }

        [Fact]
        public void TheSnapshotKeepsTrackedRecyclingProgress()
        {
            var game = MapScene.MainScene(MapScene.Grid(Type.Wasteland));
            Frames(1);
            var aux = game.GameState.buildingUnlocksAuxState;
            aux.StartTracking(BuildingUnlocksAuxState.Tracked.TypeRecycled, 3, Type.Turbine);
            aux.hasRemovedOneFullyEmptyDredger = true;

            var copy = game.GameState.GetCopyOfState().buildingUnlocksAuxState;

            Assert.True(copy.isTrackingRecycling);
            Assert.Equal(3, copy.recyclingCountLeft);
            Assert.Equal(Type.Turbine, copy.recycledTypeToTrack);
            Assert.True(copy.hasRemovedOneFullyEmptyDredger);
        }
    }
}
