/*
 * Handles placement, registration and teardown for the station held in
 * GameState.WaterRecyclerStation, from which LoadingPort placement pathfinds. The station
 * registers itself before the command runs. On removal it clears that slot only if the slot still
 * points to it. After placement, an Ice old type on its root tile is rewritten to River or Ocean
 * depending on the mission.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Lib.Recyclers;
using Model.Buildings.Tier1;
using Model.Commands;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	/// <summary>
	/// The WaterRecyclerStation building registers itself as the game's water recycler station while it is placed.
	/// On some missions it has to be placed next to the airship.
	/// </summary>
	[System.Serializable]
	public class WaterRecyclerStation : Building
	{
		public WaterRecyclerStation(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{ }
		
		public override bool AllowedOnTile(Tile tile)
		{
			if (tile == null)
				return false;

			// The bool conversion skips the airship rule when there is no GameController instance.
			if ((bool)GameController.Instance
			    && (GameController.Instance.Mission == Mission.TemperateRiver
			        || GameController.Instance.Mission == Mission.TemperateHillAndDale
			        || GameController.Instance.Mission == Mission.TemperateBay))
			{
				var foundAirship = false;
				// Only the three listed missions require an orthogonally adjacent airship tile.
				foreach (var neighbour in tile.Get4Neighbours())
				{
					if (neighbour.type == Type.Airship)
					{
						foundAirship = true;
						break;
					}
				}
				
				return base.AllowedOnTile(tile) && foundAirship;
			}
			
			return base.AllowedOnTile(tile);
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			return ChangeToBuildingType();
		}
		
		public override void RunPostCommandPlacementLogic(Command c)
		{
			base.RunPostCommandPlacementLogic(c);
			var rootTile = Controller.Map.MapController.Instance.MapState.GetTile(x, z);
			// The River replacement applies to the two listed missions, and every other mission
			// gets Ocean.
			if (rootTile.oldType == Type.Ice && (bool)GameController.Instance)
			{
				if (GameController.Instance.Mission == Mission.ContinentalOutskirt
				    || GameController.Instance.Mission == Mission.SubpolarRiver)
				{
					rootTile.oldType = Type.River;
				}
				else
				{
					rootTile.oldType = Type.Ocean;
				}
			}
		}

		public override void RunPreCommandPlacementLogic(Command c)
		{
			base.RunPreCommandPlacementLogic(c);
			GameController.Instance.GameState.WaterRecyclerStation = this;
		}

		public override void RunWhenRemovedPlacementLogic()
		{
			base.RunWhenRemovedPlacementLogic();
			// Checked so that removing a station that is no longer registered leaves the current
			// one in place.
			if (GameController.Instance.GameState.WaterRecyclerStation == this)
			{
				GameController.Instance.GameState.WaterRecyclerStation = null;
			}
		}
	}
}
