/*
 * Converts a body of deep ocean around a purifier into lagoon. The site must have ocean on all
 * eight neighbouring tiles. A four-way flood fill from the root tile gathers connected ocean tiles
 * below sea level. If more than 240 tiles are reached, the fill stops and records AreaTooLarge,
 * and PlacementCheckAtRootTile then refuses the spot. GenerateDeltasForBuilding runs the fill
 * again, turns each filled tile into lagoon or rubble lagoon and locks every changed coordinate.
 */
using System.Collections.Generic;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class Purifier : Building, IHasCantPlaceReason, IHasClimateEffectivenessRange
	{
		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;
		
		/// <summary>
		/// This is the cap on the number of tiles in the fill. The 241st tile added trips
		/// AreaTooLarge.
		/// </summary>
		private int _maxFillCount = 240;
		private HashSet<Tile> _floodedTiles;
		/// <summary>
		/// The reason is not serialized. It is reset at the start of every placement check and
		/// every fill.
		/// </summary>
		[System.NonSerialized]
		private CantPlaceReason _cantPlaceReason;
		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		public Purifier(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			_cantPlaceReason = CantPlaceReason.None;
		}

		public override bool AllowedOnTile(Tile tile)
		{
			if (!base.AllowedOnTile(tile))
			{
				return false;
			}

			bool validLocation = false;

			// The flag becomes true as soon as any neighbour is not ocean, and the result is its
			// negation. Placement therefore passes only when all eight neighbours are ocean.
			foreach (Tile neighbour in tile.Get8Neighbours())
			{
				if (!neighbour.type.IsOcean())
				{
					validLocation = true;
				}
			}

			return !validLocation;
		}

		public override bool PlacementCheckAtRootTile()
		{
			_cantPlaceReason = CantPlaceReason.None;
			
			// The fill is run here only for its side effect on _cantPlaceReason. The tile set it
			// returns is ignored.
			GetTilesInRange();

			return !(_cantPlaceReason == CantPlaceReason.AreaTooLarge);
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

			List<Delta> deltas = CalcDeltasForClimateRange(_climateRange);
			
			deltas.AddRange(ChangeToBuildingType());
			
			CoordsToLock = new List<Vector2Int>();
			
			foreach (Delta delta in deltas)
			{
				CoordsToLock.Add(new Vector2Int(delta.x, delta.z));
			}

			return deltas;
		}

		protected override bool AffectsType(Type tileType)
		{
			return tileType.IsOcean();
		}

		private static bool PassesTileChecks(Tile tile)
		{
			// Shallow ocean at height 0 or above stops the fill, so only connected deep water is
			// converted.
			return tile.type.IsOcean() && tile.height < 0;
		}

		private HashSet<Tile> GetTilesInRange()
		{
			_floodedTiles = new HashSet<Tile>();
			_cantPlaceReason = CantPlaceReason.None;
			FloodFill(RootTile);
			
			if (_cantPlaceReason == CantPlaceReason.AreaTooLarge)
			{
				// if it got too big just consider no tiles affected
				_floodedTiles = new HashSet<Tile>();
			}

			return _floodedTiles;
		}

		private void FloodFill(Tile t)
		{
			if (!PassesTileChecks(t))
			{
				return;
			}

			if (_floodedTiles.Contains(t))
			{
				return;
			}
			
			_floodedTiles.Add(t);
			
			// The check comes after the add, so at most 241 tiles are stored before the fill gives
			// up. Branches that are still pending return on their next call because the tile
			// checks fail or the tiles are already in the set.
			if (_floodedTiles.Count > _maxFillCount)
			{
				_cantPlaceReason = CantPlaceReason.AreaTooLarge;
				return;
			}

			// north
			Tile north = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z + 1);
			if (north != null)
			{
				FloodFill(north);
			}
			
			// south
			Tile south = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x, t.z - 1);
			if (south != null)
			{
				FloodFill(south);
			}
			
			// west
			Tile west = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x - 1, t.z);
			if (west != null)
			{
				FloodFill(west);
			}
			
			// east
			Tile east = MonoSingleton<MapController>.Instance.MapState.GetTile(t.x + 1, t.z);
			if (east != null)
			{
				FloodFill(east);
			}
		}
		
		public CantPlaceReason GetCantPlaceReason()
		{
			return _cantPlaceReason;
		}
		
		public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange)
		{
			List<Delta> deltas = new List<Delta>();

			foreach (Tile t in GetTilesInRange())
			{
				// A rubble tile that passed the ocean checks becomes rubble lagoon. Every other
				// filled tile becomes plain lagoon.
				if (t.type == Type.Rubble)
				{
					deltas.Add(new Delta(t, Type.RubbleLagoon));
				}
				else
				{
					deltas.Add(new Delta(t, Type.Lagoon));
				}
			}

			return deltas;
		}
	}
}
