using System.Collections.Generic;
using System.IO;
using System.Linq;
using Controller.Map;
using Data;
using Model;
using UnityEngine;
using View.Handlers;
using Xunit;
using Type = Model.Type;

namespace Game.Tests
{
    /// <summary>RisingLakeHandler: the caldera's lake floor laid in ten timed batches, resumed after a reload.</summary>
    public class ViewRisingLakeTests : ViewTest
    {
        MissionData[] m_Missions;

        [Fact]
        public void AReloadAfterTheLakeRoseLaysTheRestOfTheFloorInBatchesThenSaves()
        {
            // The caldera's mission data: the first mission's, under the caldera's key.
            var config = MissionConfig.Instance;
            m_Missions = config.missionData;
            var caldera = Object.Instantiate(config.GetDataForKey(Mission.TemperateRiver));
            caldera.mission = Mission.TropicalCaldera;
            config.missionData = m_Missions.Append(caldera).ToArray();

            var tiles = MapScene.Grid(Type.Wasteland);
            var lake = new List<Vector2Int>();
            for (int i = 0; i < 20; i++)
            {
                lake.Add(new Vector2Int(20 + i % 5, 20 + i / 5));
                if (i % 4 == 0) tiles[20 + i % 5, 20 + i / 5].type = Type.Rock;
            }
            var game = MapScene.MainScene(tiles);
            var state = game.GameState;
            state.missionKey = Mission.TropicalCaldera;
            state.mapState.tilesToReplaceWithLake = lake;
            state.climateState.hasPlayedRisingLake = true; // saved mid-sequence
            MapScene.ViewGrid();
            var lakePrefab = MapScene.Prefab<MeshRenderer>("Lake");
            lakePrefab.sharedMaterial = new Material((Shader)null);
            MapScene.Add<RisingLakeHandler>(r => r.lakePrefab = lakePrefab.gameObject);
            var map = state.mapState;
            int Done() => lake.Count(p => map.GetTile(p).type == Type.LakeFloor || map.GetTile(p).type == Type.OceanRock);

            Frames(5, 0.1f);
            Assert.Equal(4, Done()); // 20 / 10 + 2 a batch
            Assert.True(game.CurrentInteractionMode.DisableBuildingPlacement);
            Frames(40, 0.1f);
            Assert.Equal(20, Done());
            Assert.Equal(Type.OceanRock, map.GetTile(20, 20).type); // rock sinks as ocean rock
            Assert.Equal(Type.LakeFloor, map.GetTile(21, 20).type);
            Assert.Equal(new List<Vector2Int>(state.mapState.tilesToReplaceWithLake), lake); // the saved list stays whole
            Assert.False(state.climateState.hasReplacedLakeFloor);

            Frames(90, 0.1f); // ten batches, then the save, then 2 s
            Assert.True(state.climateState.hasReplacedLakeFloor);
            Assert.False(game.CurrentInteractionMode.DisableBuildingPlacement);
            Assert.True(File.Exists(Path.Combine(DataPath, "test", "Saves", "autosave.save")));
            Assert.Single(Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name == "Lake(Clone)" && r.transform.position.y == 2.4f));
            AssertNoExceptionsFrom("RisingLakeHandler");
        }

        public override void Dispose()
        {
            if (m_Missions != null) MissionConfig.Instance.missionData = m_Missions;
            base.Dispose();
        }
    }
}
