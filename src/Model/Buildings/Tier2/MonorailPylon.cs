/*
 * Places monorail pylons that grant MonorailAccess to nearby tiles and keep a two-way link graph
 * with other pylons within Range. Links are found when deltas are generated and mirrored onto the
 * partner pylons after placement or undo. Removal strips this pylon from its partners' sets.
 * Because object references are not serialized, links are saved as coordinates and turned back
 * into pylons on Load, which requires the other pylons to already be in the map state.
 * GetPathablePylons walks the graph and records hop counts, which NodeDistanceTo then reads back.
 */
using Controller.Map;
using Data;
using Framework;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using System.Collections.Generic;
using System.Linq;
using Model.Buildings.Tier3;
using UnityEngine;
using Utils;

namespace Model.Buildings.Tier2
{
	[System.Serializable]
	public class MonorailPylon : Building, IShowMaxRange
	{
		/// <summary>
		/// This list is the serialized form of connectedPylons. Save fills it, and Load reads it
		/// back.
		/// </summary>
		public List<Vector2Int> connectedPylonCoords;

		[System.NonSerialized] 
		public HashSet<MonorailPylon> connectedPylons;
		
		//AStar
		[System.NonSerialized] public int g;
		[System.NonSerialized] public int h;
		[System.NonSerialized] public int f;
		[System.NonSerialized] public MonorailPylon parent;
		
		/// <summary>
		/// These two fields are filled only by GetPathablePylons. Until that call they stay null,
		/// and NodeDistanceTo returns -1.
		/// </summary>
		private HashSet<MonorailPylon> _pathablePylons;
		private Dictionary<MonorailPylon, int> _pathablePylonDistances;

		public MonorailPylon(int x, int z, Data.BuildingData buildingData) : base(x, z, buildingData) { }

		public override bool AllowedOnTile(Tile tile)
		{
			// Intact concrete bypasses the base rules. It only needs to be at or above sea level
			// and free of radioactivity. Rubble and all other tiles use the base check.
			if (tile.type.IsConcrete() && !tile.type.IsRubble())
			{
				return tile.height >= 0 && tile.radioactivity <= 0;
			}

			return base.AllowedOnTile(tile);
		}

		public override List<Delta> GenerateDeltasForBuilding()
		{
			// Links are found from the pylon's own side at delta time.
			// RunPostCommandPlacementLogic adds the reverse links once placement has happened.
			connectedPylons = new HashSet<MonorailPylon>(GetOtherMonorailPylonsInRange());
			List<Delta> deltas = new List<Delta>();
				
			foreach (Tile resourceTile in GetResourceRangeTiles())
			{
				if (resourceTile == null) continue;
					
				// The tile type stays the same and only the MonorailAccess resource is added, so
				// the ground itself is not altered.
				deltas.Add(new Delta(resourceTile,
					resourceTile.type,
					new List<Resource> {Resource.MonorailAccess}));
			}
				
			deltas.AddRange(ChangeToBuildingType());

			return deltas;
		}

		public override void RunOnUndoInstantiationLogic()
		{
			base.RunOnUndoInstantiationLogic();
			// After an undo restores this pylon, its neighbours are searched again and each one
			// gets a link back, so the graph is two-way again.
			connectedPylons = new HashSet<MonorailPylon>(GetOtherMonorailPylonsInRange());

			foreach (MonorailPylon connectedPylon in connectedPylons)
			{
				if (!connectedPylon.connectedPylons.Contains(this))
				{
					connectedPylon.connectedPylons.Add(this);
				}
			}
		}

		public override void RunPostCommandPlacementLogic(Commands.Command c)
		{
			base.RunPostCommandPlacementLogic(c);
			foreach (MonorailPylon connectedPylon in connectedPylons)
			{
				if (!connectedPylon.connectedPylons.Contains(this))
				{
					connectedPylon.connectedPylons.Add(this);
				}
			}
		}

		public List<MonorailPylon> GetOtherMonorailPylonsInRange()
		{
			List<MonorailPylon> monorailPylons = new List<MonorailPylon>();
			HashSet<Tile> tilesInCircle = GetMaxRangeTiles();
            
			foreach (Tile t in tilesInCircle)
			{
				if (t == null)
				{
					continue;
				}

				if (t.type.IsMonorailNode())
				{
					// Each tile of a multi-tile pylon can return the same building. The list can
					// therefore repeat a pylon, but the callers put it into a HashSet, which
					// removes the repeats.
					MonorailPylon pylon = (MonorailPylon)MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(t);

					if (pylon != this && pylon != null)
					{
						monorailPylons.Add(pylon);
					}
				}
			}

			return monorailPylons;
		}

		public virtual HashSet<Tile> GetMaxRangeTiles()
		{
			HashSet<Tile> tilesInRange = new HashSet<Tile>();

			List<Tile> tilesInCircle = GetTilesInCircle(Range);
            
			foreach (Tile t in tilesInCircle)
			{
				if (t == null)
				{
					continue;
				}

				tilesInRange.Add(t);
			}

			return tilesInRange;
		}

		public virtual HashSet<Tile> GetResourceRangeTiles()
		{
			HashSet<Tile> tilesInRange = new HashSet<Tile>();
			// The resource area is a smaller circle than the link range. With Range 10, for
			// example, it has radius 10 / 2 + 1 = 6.
			List<Tile> tilesInCircle = GetTilesInCircle(Range / 2 + 1);
            
			foreach (Tile t in tilesInCircle)
			{
				if (t == null)
				{
					continue;
				}

				tilesInRange.Add(t);
			}

			return tilesInRange;
		}

		public override void Load(MapState mapState)
		{
			base.Load(mapState);
			
			connectedPylons = new HashSet<MonorailPylon>();
			
			foreach (Vector2Int pylonCoord in connectedPylonCoords)
			{
				Tile coordTile = mapState.GetTile(pylonCoord.x, pylonCoord.y);
				// Coordinates that no longer hold a pylon are dropped, so a stale save entry
				// cannot bring back a link.
				if (mapState.GetBuildingAt(coordTile) is MonorailPylon pylon)
				{
					connectedPylons.Add(pylon);
				}
			}
		}

		public override void Save()
		{
			base.Save();
			
			connectedPylonCoords = new List<Vector2Int>();
			foreach (MonorailPylon pylon in connectedPylons)
			{
				if (pylon != null)
				{
					connectedPylonCoords.Add(new Vector2Int(pylon.x, pylon.z));
				}
			}
		}

		public HashSet<Tile> GetTilesCoveredByPylons(HashSet<MonorailPylon> pylons)
		{
			HashSet<Tile> tilesCovered = new HashSet<Tile>();
			
			foreach (MonorailPylon pylon in pylons)
			{
				// Overlapping coverage is merged into one set, so a tile served by several pylons
				// appears once.
				tilesCovered.AddRange(pylon.GetResourceRangeTiles().ToArray());
			}

			return tilesCovered;
		}

		public HashSet<MonorailPylon> GetPathablePylons()
		{
			_pathablePylons = new HashSet<MonorailPylon>();
			_pathablePylonDistances = new Dictionary<MonorailPylon, int>();
			// The start pylon counts as distance 1. In a chain A–B–C searched from A, A is 1, B is
			// 2 and C is 3.
			GetPathablePylonsRecursive(this, 1);
			return _pathablePylons;
		}

		/// <summary>
		/// Returns -1 when GetPathablePylons was not called on this pylon or did not reach other.
		/// Otherwise it returns the shortest hop count from that last walk.
		/// </summary>
		public int NodeDistanceTo(MonorailPylon other)
		{
			if (_pathablePylons == null || !_pathablePylons.Contains(other))
			{
				return -1;
			}
			if (_pathablePylonDistances == null || !_pathablePylonDistances.ContainsKey(other))
			{
				return -1;
			}

			return _pathablePylonDistances[other];
		}
		
		/// <summary>
		/// A pylon is visited again only when reached by a shorter path, so cycles in the link graph end the walk.
		/// </summary>
		private void GetPathablePylonsRecursive(MonorailPylon pylon, int distSoFar)
		{
			if (pylon == null || (_pathablePylonDistances.TryGetValue(pylon, out int knownDist) && knownDist <= distSoFar))
			{
				return;
			}
			
			_pathablePylons.Add(pylon);
			// This overwrites a longer distance recorded earlier. The connected pylons are then
			// visited again from the shorter path, so they get the lower count as well.
			_pathablePylonDistances[pylon] = distSoFar;

			foreach (MonorailPylon connectedPylon in pylon.connectedPylons)
			{
				if (connectedPylon != null)
				{
					GetPathablePylonsRecursive(connectedPylon, distSoFar + 1);
				}
			}
		}

		public override void RunWhenRemovedPlacementLogic()
		{
			base.RunWhenRemovedPlacementLogic();
			
			//remove me from connectedPylons
			foreach (MonorailPylon connectedPylon in connectedPylons.ToArray())
			{
				if (connectedPylon.connectedPylons.Contains(this))
				{
					connectedPylon.connectedPylons.Remove(this);
				}
			}
			
			connectedPylons = new HashSet<MonorailPylon>();
			
			// A recycling beacon registered at this pylon's coordinates is taken out of the map
			// state's list along with the pylon.
			if (RecyclingBeacon.HasRecyclingBeaconAtCoords(x, z))
			{
				MonoSingleton<MapController>.Instance.MapState.RecyclingBeaconCoords.Remove(
					new Vector2Int(x, z));
			}
		}
	}
}
