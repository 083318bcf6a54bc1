/*
 * Lock built on a tile that has a lower river tile beside it, treated as a waterfall.
 * AllowedOnTile finds that neighbour and stores it in _waterfallNeighbour.
 * GenerateDeltasForBuilding then reads it to face the lock toward the drop and sets every
 * footprint delta one below its current height. Rotation comes only through SetRotation, since
 * Rotate does nothing.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class PoundLock : Building, IRotatable
	{
		/// <summary>
		/// Set as a side effect of AllowedOnTile. A later check on another tile overwrites it, and
		/// a failed check leaves the old value in place.
		/// </summary>
		private Tile _waterfallNeighbour;

		public PoundLock(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{

		}

		public override bool AllowedOnTile(Tile tile)
		{
			if (tile == null)
				return false;

			if (!AllowedTypes.Contains(tile.type))
				return false;

			var found = false;
			foreach (var neighbour in tile.Get4Neighbours())
			{
				// Needs to be next to waterfall
				if (neighbour.type == Type.River && neighbour.height < tile.height)
				{
					found = true;
					_waterfallNeighbour = neighbour;
					break;
				}
			}

			return found;
		}

		// Pound lock can be built on Ocean
		public override bool TileHasRequiredResources(Tile tile)
		{
			return true;
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			if (_waterfallNeighbour != null)
			{
				// Lower x gives rotation 2, higher x gives 0, lower z gives 1 and higher z gives
				// 3. With one orthogonal neighbour only one of these matches.
				if (_waterfallNeighbour.x < x) SetRotation(2);
				if (_waterfallNeighbour.x > x) SetRotation(0);
				if (_waterfallNeighbour.z < z) SetRotation(1);
				if (_waterfallNeighbour.z > z) SetRotation(3);
			}

			var deltas = ChangeToBuildingType();
			foreach (var delta in deltas)
			{
				// The height is read from the map tile, so a lock tile at height 3 gets newHeight
				// 2.
				delta.newHeight = MapController.Instance.MapState.GetTile(delta.x, delta.z).height - 1;
			}
			return deltas;
		}

		public void Rotate(bool backwards = false)
		{
		}

		// Can't rotate on its own
		public void SetRotation(int newRotation)
		{
			rotation = newRotation;
		}

		public int GetRotation()
		{
			return rotation;
		}
	}
}
