/*
 * Rocket stage limited to the same centered square as the silo, without the building-type check.
 * After placement it records its Type as the game's current rocket stage.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Model.Commands;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class RocketStage : Building
	{
		/// <summary>
		/// Stage number given to the constructor and serialized with the building.
		/// </summary>
		[SerializeField]
		public int stage;

		public RocketStage(int x, int z, BuildingData buildingData, int stage) : base(x, z, buildingData)
		{
			this.stage = stage;
		}
		
		public override bool AllowedOnTile(Tile tile)
		{
			var mapSizeHalved = Config.GameConstants.MapSize / 2;
			var sizeHalved = Footprint.x / 2;
			return (tile.x >= mapSizeHalved - sizeHalved && tile.x <= mapSizeHalved + sizeHalved) &&
			       (tile.z >= mapSizeHalved - sizeHalved && tile.z <= mapSizeHalved + sizeHalved);
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
		
		public override void RunPostCommandPlacementLogic(Command c)
		{
			base.RunPostCommandPlacementLogic(c);
			// Runs after the base post-placement logic, so the most recently placed stage is the
			// one recorded.
			GameController.Instance.GameState.currentRocketStage = Type;
		}
	}
}
