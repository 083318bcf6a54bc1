/*
 * Rotatable building that turns one tile, Range steps away in its facing direction, into Rock.
 * _xDelta and _yDelta hold the unit direction, and RotateClockwise steps through the
 * _rotationDeltas table. GetNewRockTile reads the target tile. PlacementCheckAtRootTile accepts
 * the target only if it is buildable land or land vegetation, and GenerateDeltasForBuilding turns
 * it to Rock and locks it alongside the footprint.
 */
using System.Collections.Generic;
using Config;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model.Buildings.Interfaces;
using Model.Commands;
using UnityEngine;
using Model;
using Type = Model.Type;

namespace Model.Buildings.Tier3
{
	[System.Serializable]
	public class RockHopper : Building, IRotatable, IHasCantPlaceReason, IShowContextualMonorailHighlight
	{
		private int _xDelta;
		private int _yDelta;
		/// <summary>
		/// Each entry maps a direction (x, y) to the one after a clockwise turn. The four entries
		/// form a cycle: (0,-1), (-1,0), (0,1), (1,0), back to (0,-1).
		/// </summary>
		private readonly RotationDeltas[] _rotationDeltas;

		private CantPlaceReason _cantPlaceReason;
		
		public RockHopper(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			_rotationDeltas = new RotationDeltas[4];
			_rotationDeltas[0] = new RotationDeltas(0, -1, -1, 0); // down
			_rotationDeltas[1] = new RotationDeltas(-1, 0, 0, 1); // left
			_rotationDeltas[2] = new RotationDeltas(0, 1, 1, 0); // up
			_rotationDeltas[3] = new RotationDeltas(1, 0, 0, -1); // right

			// Starts at direction (-1, 0). The first RotateClockwise matches entry 1, sets the
			// direction to (0, 1) and sets rotation to 1.
			_xDelta = _rotationDeltas[1].x;
			_yDelta = _rotationDeltas[1].y;
		}
		
		public override bool PlacementCheckAtRootTile()
		{
			var newRockTile = GetNewRockTile();
			// A null target, for example one the map does not return, blocks placement.
			var canPlace = newRockTile != null && (newRockTile.type.IsBuildableLand() || newRockTile.type.IsLandVegetation());

			// BuildingInTheWay is reported only when the rock tile fails while the root tile
			// itself is allowed. Otherwise the reason is None.
			_cantPlaceReason = !canPlace && AllowedOnTile(RootTile)
				? CantPlaceReason.BuildingInTheWay
				: CantPlaceReason.None;
			
			return canPlace;
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			var deltas = new List<Delta>();
			
			CoordsToLock = new List<Vector2Int>();
			var newRockTile = GetNewRockTile();
			if (newRockTile != null)
			{
				if (newRockTile.type.IsBuildableLand() || newRockTile.type.IsLandVegetation())
				{
					deltas.Add(new Delta(newRockTile, Model.Type.Rock, null, null, newRockTile.height, null, null, true, -98, -1, -1, -1, false, false));
					CoordsToLock.Add(new Vector2Int(newRockTile.x, newRockTile.z));
				}
			}

			deltas.AddRange(ChangeToBuildingType());
			
			return deltas;
		}
		
		public Tile GetNewRockTile()
		{
			// For example, Range 3 facing (0, 1) from (10, 10) targets tile (10, 13).
			return MapController.Instance.MapState.GetTile(x + _xDelta * Range, z + _yDelta * Range);
		}
		
		public void Rotate(bool backwards = false)
		{
			RotateClockwise();

			// Backwards is done as three clockwise turns, which equals one counter-clockwise turn.
			if (backwards)
			{
				RotateClockwise();
				RotateClockwise();
			}
		}
		
		private void RotateClockwise()
		{
			foreach (var rotationDelta in _rotationDeltas)
			{
				if (_xDelta == rotationDelta.x && _yDelta == rotationDelta.y)
				{
					_xDelta = rotationDelta.resultingX;
					_yDelta = rotationDelta.resultingY;
					// Rotation becomes the index of the matched entry, meaning the direction
					// before the turn.
					rotation = _rotationDeltas.IndexOf(rotationDelta);
					AllowedOnTile(RootTile);
					return;
				}
			}
		}
		
		public void SetRotation(int newRotation)
		{
			// Do nothing as rotation changes by other means
		}

		public int GetRotation()
		{
			return rotation;
		}
		
		public Vector2Int GetCenter()
		{
			// Before a research center has been placed, the center is offset by one on both axes,
			// so (5, 5) reports (6, 6).
			if (!GameController.Instance.GameState.hasResearchCenterBeenPlaced)
			{
				return new Vector2Int(x + 1, z + 1);
			}

			return new Vector2Int(x, z);
		}

		public CantPlaceReason GetCantPlaceReason()
		{
			return _cantPlaceReason;
		}

		public bool UseMaxRangeTiles()
		{
			return true;
		}

		private struct RotationDeltas
		{
			public int x;
			public int y;
			public int resultingX;
			public int resultingY;

			public RotationDeltas(int x, int y, int resultingX, int resultingY)
			{
				this.x = x;
				this.y = y;
				this.resultingX = resultingX;
				this.resultingY = resultingY;
			}
		}
	}
}
