/*
 * Spreads the Power resource over a filled circle around a power pylon. Every tile type is
 * affected, so all tiles in the circle that exist on the map gain Power without changing type. In
 * the TemperateBay mission the range is doubled, and the number of buildings one pylon can connect
 * to shrinks as the difficulty's building cost multiplier grows. Connection checks and counts are
 * handed to ConnectivityHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Global;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class PowerPylon : Building, IHasHasConnectivityLimit, IShowMaxAllowedRange
	{
		public override int Range
		{
			get
			{
				// With no GameController instance, for example outside a running game, the base
				// range is used. Otherwise a base range of 5 becomes 10 in TemperateBay.
				if (!MonoSingleton<GameController>.Instance || MonoSingleton<GameController>.Instance.Mission != Mission.TemperateBay)
				{
					return base.Range;
				}

				return Mathf.RoundToInt(base.Range * 2f);
			}
		}
		
		public override int ConnectedBuildingLimit
		{
			get
			{
				// The limit is 7 × (200 − multiplier) / 150, rounded, but never below 3. A
				// multiplier of 50 gives 7, 100 gives 4.67 and rounds to 5, and 200 or more gives
				// 3.
				return Mathf.RoundToInt(Mathf.Max(
					7f * (200f - MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.difficultyState.
						buildingCostMultiplier) / 150f, 3f));
			}
		}

		public PowerPylon(int x, int z, BuildingData buildingData) : base(x, z, buildingData) { }

		protected override bool AffectsType(Type tileType)
		{
			return true;
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			HashSet<Delta> resourceDeltas = new HashSet<Delta>();

			Tile rootTile = MonoSingleton<MapController>.Instance.MapState.GetTile(x, z);
			// The circle is centred on the root tile's coordinates. Offsets off the map return
			// null and are skipped.
			foreach (Vector2Int offset in CartesianUtils.GetFilledCircle(Range, new Vector2Int(rootTile.x, rootTile.z)))
			{
				Tile t = MonoSingleton<MapController>.Instance.MapState.GetTile(offset.x, offset.y);
				if (t == null)
				{
					continue;
				}

				if (AffectsType(t.type))
				{
					resourceDeltas.Add(new Delta(t, t.type,
						new List<Resource> {Resource.Power}));
				}
			}

			List<Delta> deltas = resourceDeltas.ToList();

			deltas.AddRange(ChangeToBuildingType());

			return SortDeltasByDistanceToBuilding(deltas);
		}

		public bool CanBeConnectedTo()
		{
			return ConnectivityHelper.CanBeConnectedTo(this, Resource.Power);
		}

		public int GetCurrentConnectionCount()
		{
			return ConnectivityHelper.GetCurrentConnectionCount(this, Resource.Power);
		}

		/// <summary>
		/// When the maximum range is shown, every tile that already carries Power is highlighted,
		/// not just the tiles in this pylon's own circle.
		/// </summary>
		public bool ShouldShowTileAsPartOfMaxRange(Tile tile)
		{
			return tile.HasResource(Resource.Power);
		}
		
	}
}
