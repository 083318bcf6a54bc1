using System.Collections.Generic;
using Config;
using Controller;
using Controller.Map;
using Lib;
using Model;
using Model.Buildings;
using Model.Commands;
using UnityEngine;

namespace Model.Buildings.Tier3
{
    [System.Serializable]
    public class AirRecyclerStation : Building
    {
        /// <summary>
        /// Saved so the tile type from before placement is still known later, after the tile itself
        /// has changed.
        /// </summary>
        [SerializeField] private Type originalType;
        /// <summary>
        /// Recycles into Ocean only if the original tile was ocean; every other original type gives
        /// River.
        /// </summary>
        public Model.Type GetTypeWhenRecycled()
        {
            if (this.originalType.IsOcean())
            {
                return Type.Ocean;
            }

            return Type.River;
        }
        
        public AirRecyclerStation(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData)
        {
        }

        public override List<Delta> GenerateDeltasForBuilding()
        {
            var thisTile = MapController.Instance.MapState.GetTile(x, z);
            // Must be recorded here, before the deltas are applied and the tile changes.
            originalType = thisTile.oldType;
            // The clear is built on the tile the station will stand on: on the two city missions
            // that is the tile RunPreCommandPlacementLogic moves it to, so the tile clicked keeps
            // its ground.
            var clearedTile = GameController.Instance.Mission == Mission.CoastalCity || GameController.Instance.Mission == Mission.IslandCity
                ? MapController.Instance.MapState.GetTile(GameConstants.MapSize / 2, 3)
                : thisTile;
            var deltaClear = new Delta(clearedTile, clearedTile.oldType);
            // On the two city missions the station delta targets the fixed tile (MapSize/2, 3)
            // instead of the placed tile; RunPreCommandPlacementLogic moves x and z to that tile
            // on both of them.
            var deltaSetAllTiles = new Delta(GameController.Instance.Mission == Mission.CoastalCity || GameController.Instance.Mission == Mission.IslandCity
                ? MapController.Instance.MapState.GetTile(GameConstants.MapSize / 2, 3)
                : thisTile, Type.AirRecyclerStation);

            // Tutorial recording always uses the placed tile and resets it to Ocean.
            if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                deltaClear = new Delta(thisTile, Model.Type.Ocean);
                deltaSetAllTiles = new Delta(thisTile, Model.Type.AirRecyclerStation);
            }

            return new List<Delta>() {deltaClear, deltaSetAllTiles};
        }

        public override void RunPreCommandPlacementLogic(Command c)
        {
            base.RunPreCommandPlacementLogic(c);

            // Registered as the game's single station before any early return, so it is set in
            // every mission and mode.
            GameController.Instance.GameState.AirRecyclerStation = this;

            if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
            {
                return;
            }
            
            if (GameController.Instance.Mission != Mission.CoastalCity && GameController.Instance.Mission != Mission.IslandCity)
            {
                return;
            }
            
            x = GameConstants.MapSize / 2;
            z = 3;
        }

        public override void RunWhenRemovedPlacementLogic()
        {
            base.RunWhenRemovedPlacementLogic();
            // Clears the reference only if it still points to this instance, leaving a newer
            // station registered.
            if (GameController.Instance.GameState.AirRecyclerStation == this)
            {
                GameController.Instance.GameState.AirRecyclerStation = null;
            }
        }
    }
}
