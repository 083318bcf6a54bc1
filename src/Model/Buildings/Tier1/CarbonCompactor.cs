/*
 * Turns forest tiles within Range into ash or greenery around a central rock circle whose radius
 * grows with the number of trees found. GenerateDeltasForBuilding first gathers the tree tiles and
 * derives the rock radius in GetChangeRange. It then adds per-tree deltas only for trees outside
 * that radius, followed by the rock circle and the footprint, and locks every delta coordinate.
 * TreeTiles keeps the trees from the latest call, and GetMaxRangeTiles reports the whole Range
 * circle for highlighting.
 */
using System.Collections.Generic;
using Controller;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Type = Model.Type;

namespace Model.Buildings.Tier1
{
	[System.Serializable]
	public class CarbonCompactor : Building, IShowMaxRange
	{
		/// <summary>
		/// Filled by GenerateDeltasForBuilding and null until it first runs.
		/// </summary>
		public List<Tile> TreeTiles { get; private set; }

		public CarbonCompactor(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
		}
		
		public override List<Delta> GenerateDeltasForBuilding()
		{
			TreeTiles = GetTreeTilesInCircle(Range);
			var changeRange = GetChangeRange(TreeTiles);
			// Any tree at all guarantees a rock radius of at least 1, even when the rounding in
			// GetChangeRange gave 0.
			if (TreeTiles.Count > 0)
			{
				changeRange = UnityEngine.Mathf.Max(changeRange, 1);
			}
			var restoreTiles = GetTreeTilesInCircle(changeRange);
			
			var deltas = new List<Delta>();
			foreach (var tile in TreeTiles)
			{
				if (!restoreTiles.Contains(tile)) // if we are restoring these, don't set to ash and cause conflict
				{
					// Dead forest becomes ash, while ordinary and boreal forest both become
					// greenery.
					if (tile.type == Type.DeadForest)
					{
						deltas.Add(new Delta(tile, Type.Ash, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));
					}

					if (tile.type == Type.Forest)
					{
						deltas.Add(new Delta(tile, Type.Greenery, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));
					}

					if (tile.type == Type.BorealForest)
					{
						deltas.Add(new Delta(tile, Type.Greenery, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));
					}
				}
			}

			// Rock deltas cover every tree left out of the loop above, so each tree tile gets
			// exactly one delta.
			deltas.AddRange(CalcCircleTileDeltas(changeRange, Type.Rock));
			deltas.AddRange(ChangeToBuildingType());

			CoordsToLock = new List<UnityEngine.Vector2Int>();
			foreach (var d in deltas)
			{
				CoordsToLock.Add(new UnityEngine.Vector2Int(d.x, d.z));
			}
			
			return deltas;
		}
		
		private int GetChangeRange(List<Tile> treeTiles)
		{
			var treeCount = 0;
			var borealTreeCount = 0;
			foreach (var tile in treeTiles)
			{
				if (tile.type == Type.BorealForest)
				{
					borealTreeCount++;
				}
				else
				{
					treeCount++;
				}
			}

			// Boreal trees count by square root, so they add less than ordinary trees. For
			// example, with Range 8, 4 ordinary and 4 boreal trees: (4/16 + 2/16) * 8 = 3. The
			// result is capped at Range.
			return UnityEngine.Mathf.Min(UnityEngine.Mathf.RoundToInt(((treeCount / 16f) + (UnityEngine.Mathf.Sqrt(borealTreeCount) / 16f)) * Range), Range);
		}
		
		public virtual HashSet<Tile> GetMaxRangeTiles()
		{
			var rangeTiles = new HashSet<Tile>();

			foreach (var tile in GetTilesInCircle(Range))
			{
				if (tile == null)
					continue;

				rangeTiles.Add(tile);
			}

			return rangeTiles;
		}
		
		/// <summary>
		/// Keeps Forest, DeadForest and BorealForest tiles, so the same radius yields both the tree
		/// list and the restore set.
		/// </summary>
		private List<Tile> GetTreeTilesInCircle(int radius)
		{
			var tiles = GetTilesInCircle(radius);
			var treeTiles = new List<Tile>();
			foreach (var tile in tiles)
			{
				if (tile.type == Type.Forest || tile.type == Type.DeadForest || tile.type == Type.BorealForest)
				{
					treeTiles.Add(tile);
				}
			}

			return treeTiles;
		}
	}
}
