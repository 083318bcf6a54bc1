/*
 * Models a pipe hub that joins other hubs at the same height along straight rows or columns of
 * pipe, forming chains that carry water from a hub beside a river. GetPipeHubsToConnectTo picks up
 * to two hubs within reach, and GetTilesTowardsHub gives the pipe tiles between them; placement,
 * delta generation and tile preview all walk that same list. RunPreCommandPlacementLogic links the
 * connectedHubs sets of both hubs. HasWaterAccess and NumberInChain then walk those sets
 * recursively, never stepping straight back to the hub they came from. Save stores partner
 * coordinates and Load rebuilds the sets from them, while removal unlinks this hub from its
 * partners and clears their pipe flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.State;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
using TypeExtensions = Model.TypeExtensions;

namespace Model.Buildings.Tier1
{
	[Serializable]
	public class PipeHub : Building, IShowAllPossibleTiles
	{
		/// <summary>
		/// Root coordinates of connected hubs, written by Save and read back by Load; not kept
		/// current between those calls.
		/// </summary>
		public List<Vector2Int> connectedHubCoords;
		[NonSerialized] public List<Tile> ToAnimatePipesIn;
		[NonSerialized] public List<Tile> PipeHubsToUpdate;
		/// <summary>
		/// Set when this hub was placed beside river or wetland water that no partner already
		/// supplied; it ends the NumberInChain walk and makes HasWaterAccess true by itself.
		/// </summary>
		public bool HasOwnWaterSource;
		/// <summary>
		/// Hubs linked by pipe, kept in both directions by RunPreCommandPlacementLogic; null until
		/// placement or Load creates it, which HasWaterAccess checks for.
		/// </summary>
		public HashSet<PipeHub> connectedHubs;
		
		public PipeHub(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
		}

		/// <summary>
		/// A River neighbour no higher than the tile allows placement at once. Otherwise the tile
		/// needs a watered hub at the same height that still has a free connection and whose
		/// connection range reaches this tile. The tile must also carry PipeAccess, hold no pipe
		/// and not be a hub itself.
		/// </summary>
		public override bool TileHasRequiredResources(Tile tile)
		{
			foreach (Tile t in tile.Get4Neighbours())
			{
				if (t.type == Type.River && t.height <= tile.height)
					return true;
			}
			
			bool near2ConnectedWaterHubs = false;
			foreach (PipeHub otherHub in tile.GetBuildingsOfTypeInRange(new[] {Type.PipeHub}))
			{
				// One qualifying hub is enough to set the flag.
				if (otherHub.CanConnectToAnotherHub() && otherHub.Height == tile.height && otherHub.GetTilesInConnectionRange().Contains(tile) && otherHub.HasWaterAccess(null))
					near2ConnectedWaterHubs = true;
			}

			return near2ConnectedWaterHubs && tile.HasResource(Resource.PipeAccess) && tile.isPipe <= 0 && tile.type != Type.PipeHub;
		}

		/// <summary>
		/// Uses the same hubs and pipe tiles as GenerateDeltasForBuilding, adding a perpendicular
		/// strip of 2*Range-1 tiles for each pipe tile. With Range 3 the offsets run from -2 to 2,
		/// so each pipe tile is added twice: once itself and once at offset 0.
		/// </summary>
		public List<Tile> ShowAllPossibleTiles()
		{
			List<Tile> possibleTiles = new List<Tile>();
			List<PipeHub> hubsToConnectTo = GetPipeHubsToConnectTo();

			foreach (PipeHub pipeHub in hubsToConnectTo)
			{
				int deltaX = pipeHub.x - x;

				List<Vector2Int> tilesTowardsHub = GetTilesTowardsHub(pipeHub);
				foreach (Vector2Int coord in tilesTowardsHub)
				{
					Tile tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
					possibleTiles.Add(tile);
					
					Vector2Int spacingCoord = new Vector2Int(coord.x, coord.y);
					// A run along z (deltaX 0) spreads the strip along x, and a run along x
					// spreads it along z; only one axis of spacingCoord changes, and the other
					// stays at the pipe tile's value.
					for (int i = -Range + 1; i < Range; i++)
					{
						if (deltaX == 0)
							spacingCoord.x = coord.x + i;
						else
							spacingCoord.y = coord.y + i;
				
						Tile t = MapController.Instance.MapState.GetTile(spacingCoord.x, spacingCoord.y);
						if (t != null)
							possibleTiles.Add(t);
					}
				}				
			}

			return possibleTiles;
		}

		public override bool AllowedOnTile(Tile tile)
		{
			// A tile that already carries pipe can never host a hub. Intact concrete is accepted
			// before the land check, while rubble falls through to that check.
			if (tile.isPipe > 0)
				return false;
			
			if (tile.type.IsConcrete() && !tile.type.IsRubble())
				return true;
			
			return tile.type.IsBuildableLand() || tile.type == Type.Rock;
		}

		public override bool ProvidesResource(Resource resource)
		{
			if (resource == Resource.PipeAccess)
			{
				// A hub offers PipeAccess only while it has a free connection slot and reaches
				// water.
				if (!CanConnectToAnotherHub() || !HasWaterAccess(null))
					return false;
			}
			
			return base.ProvidesResource(resource);
		}

		/// <summary>
		/// An own water source takes one of the two connection slots, so a river-side hub accepts
		/// one partner and any other hub accepts two. A hub also stops accepting links once it is
		/// five or more steps from a source. Example: a hub with no source, one partner and chain
		/// depth 4 gives 1 &lt; 2 and 4 &lt; 5, so it can connect.
		/// </summary>
		public bool CanConnectToAnotherHub()
		{
			int currentConnectionCount = connectedHubs.Count;
			int maxConnections = 2;
			int maxLoopDepth = 5;
			if (HasOwnWaterSource)
				currentConnectionCount++;

			return currentConnectionCount < maxConnections && NumberInChain() < maxLoopDepth; 
		}

		/// <summary>
		/// Each partner clears the pipe tiles on its side and drops this hub. This hub's own
		/// connectedHubs set is left intact, and RunOnUndoInstantiationLogic relinks from it.
		/// </summary>
		public override void RunWhenRemovedPlacementLogic()
		{
			foreach (PipeHub hub in connectedHubs)
				hub.RemoveConnection(this);
			
			base.RunWhenRemovedPlacementLogic();
		}
		
		/// <summary>
		/// Pipes may also cross river and dry riverbed tiles, which the hub itself cannot stand on.
		/// </summary>
		public bool PipeAllowedOnTile(Tile tile)
		{
			return AllowedOnTile(tile) || (tile.isPipe <= 0 && (tile.type == Type.River || tile.type == Type.DryRiverbed));
		}

		/// <summary>
		/// Each pipe tile keeps its type and gets a delta with orientation 1 for a run along z or 2
		/// for a run along x, the same values IsPipeParallelTo in PipeHub2X2 tests on isPipe. Strip
		/// tiles whose type AffectsType accepts become Greenery. CoordsToLock is rebuilt on every
		/// call and receives every touched coordinate.
		/// </summary>
		public override List<Delta> GenerateDeltasForBuilding()
		{
			CoordsToLock = new List<Vector2Int>();
			
			List<Delta> deltas = new List<Delta>();
			deltas.AddRange(ChangeToBuildingType());
			
			List<PipeHub> hubsToConnectTo = GetPipeHubsToConnectTo();
			
			foreach (PipeHub pipeHub in hubsToConnectTo)
			{
				List<Vector2Int> tilesTowardsHub = GetTilesTowardsHub(pipeHub);
				int deltaX = pipeHub.x - x;
				foreach (Vector2Int coord in tilesTowardsHub)
				{
					Tile tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
					deltas.Add(new Delta(tile, tile.type, null, null, -99, null, null, true, -98, -1, deltaX == 0 ? 1 : 2, -1, false, false));
					CoordsToLock.Add(coord);
					
					Vector2Int spacingCoord = new Vector2Int(coord.x, coord.y);
					for (int i = -Range + 1; i < Range; i++)
					{
						if (deltaX == 0)
							spacingCoord.x = coord.x + i;
						else
							spacingCoord.y = coord.y + i;
				
						Tile t = MapController.Instance.MapState.GetTile(spacingCoord.x, spacingCoord.y);
						if (t != null && AffectsType(t.type))
						{
							CoordsToLock.Add(spacingCoord);
							deltas.Add(new Delta(t, Type.Greenery, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));
						}
					}
				}				
			}

			return deltas;
		}
		
		/// <summary>
		/// Replaces connectedHubs and both lists with fresh ones, so it must run before anything
		/// reads them on a new hub. Linking goes both ways: each chosen hub also records this hub
		/// and this root tile.
		/// </summary>
		public override void RunPreCommandPlacementLogic(Command c)
		{
			base.RunPreCommandPlacementLogic(c);
			
			connectedHubs = new HashSet<PipeHub>();
			ToAnimatePipesIn = new List<Tile>();
			PipeHubsToUpdate = new List<Tile>();
			
			bool requiresBuildingWaterSource = true; // Assume true until proven false
			bool adjacentToWater = false;
			// Any river or wetland neighbour counts here, while GetPipeHubsToConnectTo checks only
			// for River.
			foreach (Tile t in RootTile.Get4Neighbours())
			{
				if (t.type.ContainsRiverOrWetlands() && t.height <= Height)
					adjacentToWater = true;
			}
			
			List<PipeHub> hubsToConnectTo = GetPipeHubsToConnectTo();
			foreach (PipeHub otherHub in hubsToConnectTo)
			{
				connectedHubs.Add(otherHub);
				otherHub.connectedHubs.Add(this);
				
				PipeHubsToUpdate.Add(otherHub.RootTile);
				otherHub.PipeHubsToUpdate.Add(RootTile);
				
				List<Vector2Int> tilesTowardsHub = GetTilesTowardsHub(otherHub);
				// Passing this stops the partner from counting water reached back through this
				// hub, which its set already holds.
				if (otherHub.HasWaterAccess(this))
					requiresBuildingWaterSource = false;
				
				foreach (Vector2Int coord in tilesTowardsHub)
				{
					Tile tile = MapController.Instance.MapState.GetTile(coord.x, coord.y);
					ToAnimatePipesIn.Add(tile);
				}
			}
			
			// Farthest tiles come first, so the list runs from the partner hubs toward this one.
			ToAnimatePipesIn = ToAnimatePipesIn.OrderByDescending(d => Vector3.Distance(new Vector3(x, 0, z), new Vector3(d.x, 0, d.z))).ToList();
			
			// The hub takes its own source only when water is adjacent and no partner already
			// supplies it.
			if (adjacentToWater && requiresBuildingWaterSource)
				HasOwnWaterSource = true;

			// The range recorded here covers every on-map tile up to Range-1 steps in the four
			// directions, with none of the height or pipe checks that the connection range uses.
			foreach (Tile tile in GetTilesToAddToRange())
			{
				tile.AddBuildingInRange(this);
				coordsInRange.Add(new Vector2Int(tile.x, tile.z));
			}
		}

		/// <summary>
		/// Restores only this hub's side of each link; each partner restores its own side from its
		/// own saved coordinates. Coordinates that no longer hold a PipeHub are skipped.
		/// </summary>
		public override void Load(MapState mapState)
		{
			base.Load(mapState);
			
			connectedHubs = new HashSet<PipeHub>();
			PipeHubsToUpdate = new List<Tile>();
			ToAnimatePipesIn = new List<Tile>();
				
			foreach(Vector2Int hubCoords in connectedHubCoords)
			{
				Tile tile = mapState.GetTile(hubCoords.x, hubCoords.y);
				Building buildingAt = mapState.GetBuildingAt(tile);
				if (buildingAt is PipeHub hub)
				{
					connectedHubs.Add(hub);
					PipeHubsToUpdate.Add(mapState.GetTile(buildingAt.x, buildingAt.z));
					foreach (Vector2Int coord in GetTilesTowardsHub(hub))
					{
						ToAnimatePipesIn.Add(mapState.GetTile(coord.x, coord.y));
					}
				}
			}
		}

		public override void Save()
		{
			base.Save();
			connectedHubCoords = new List<Vector2Int>();
			foreach (PipeHub hub in connectedHubs)
				if (hub != null)
					connectedHubCoords.Add(new Vector2Int(hub.x, hub.z));
		}

		/// <summary>
		/// On undo, range tiles come from GetTilesInConnectionRange, which stops at height changes,
		/// hubs and blocked tiles, rather than from GetTilesToAddToRange.
		/// </summary>
		public override void RunOnUndoInstantiationLogic()
		{
			base.RunOnUndoInstantiationLogic();

			foreach (Tile tile in GetTilesInConnectionRange())
			{
				tile.AddBuildingInRange(this);
				coordsInRange.Add(new Vector2Int(tile.x, tile.z));
			}
				
			// Works because removal left this hub's connectedHubs set untouched.
			foreach (PipeHub otherHub in connectedHubs)
				otherHub.connectedHubs.Add(this);
		}

		/// <summary>
		/// Clears pipe flags from this hub's root tile up to, but not including, the other hub.
		/// Example: this hub at (5,5) and the other at (5,8) give delta (0,3), clamped step (0,1)
		/// and magnitude 3, so (5,5), (5,6) and (5,7) get isPipe 0.
		/// </summary>
		public void RemoveConnection(PipeHub other)
		{
			connectedHubs.Remove(other);
			Vector2Int delta = new Vector2Int(other.x - x, other.z - z);
			
			Vector2Int spacingCoord = new Vector2Int(delta.x, delta.y);
			spacingCoord.Clamp(new Vector2Int(-1, -1), new Vector2Int(1, 1));

			for (int i = 0; i < delta.magnitude; i++)
				MapController.Instance.MapState.GetTile(x + i * spacingCoord.x, z + i * spacingCoord.y).isPipe = 0;
		}
		
		/// <summary>
		/// Counts steps to a hub with its own source by following the first partner other than the
		/// caller. Example: in the chain A(source)–B–C, C calls B, B skips C and calls A, A returns
		/// 0, so B gives 1 and C gives 2. A chain with no source returns the steps to its far end.
		/// </summary>
		public int NumberInChain(PipeHub other = null)
		{
			if (HasOwnWaterSource)
				return 0;
			
			foreach (PipeHub hub in connectedHubs)
				if (hub != other)
					return hub.NumberInChain(this) + 1;
			
			return 0;
		}

		/// <summary>
		/// Depth-first search through partners that never steps straight back to the hub passed as
		/// other; pass null to search every direction from this hub.
		/// </summary>
		public bool HasWaterAccess(PipeHub other)
		{
			if (HasOwnWaterSource)
				return true;
			
			if (connectedHubs == null)
				return false;

			bool hasWaterAccess = false;
			foreach (PipeHub connectedHub in connectedHubs)
			{
				if (connectedHub != other)
					hasWaterAccess |= connectedHub.HasWaterAccess(this);
				
				if (hasWaterAccess)
					return true;
			}

			return false;
		}
		
		/// <summary>
		/// Scans the connection range in the order +x, -x, +z, -z and keeps at most two hubs: the
		/// first connectable hub with water, plus the first connectable dry hub if this hub sits
		/// beside a River tile or a watered hub was found. Example: with only dry hubs in range and
		/// no river, the list is empty.
		/// </summary>
		private List<PipeHub> GetPipeHubsToConnectTo()
		{
			List<PipeHub> pipeHubsToConnectTo = new List<PipeHub>();
			
			bool adjacentToWater = false;
			foreach (Tile t in RootTile.Get4Neighbours())
				if (t.type == Type.River && t.height <= Height)
					adjacentToWater = true;
			
			List<PipeHub> connectablePipeHubsWithWaterAccess = new List<PipeHub>();
			List<PipeHub> connectablePipeHubsWithoutWaterAccess = new List<PipeHub>();
			foreach (Tile tile in GetTilesInConnectionRange())
			{
				if (tile.type == Type.PipeHub)
				{
					PipeHub pipeHub = (PipeHub)MapController.Instance.MapState.GetBuildingAt(tile);
					if (pipeHub.CanConnectToAnotherHub())
					{
						if (pipeHub.HasWaterAccess(null))
							connectablePipeHubsWithWaterAccess.Add(pipeHub);
						else
							connectablePipeHubsWithoutWaterAccess.Add(pipeHub);
					}
				}

			}

			if (connectablePipeHubsWithWaterAccess.Count > 0)
				pipeHubsToConnectTo.Add(connectablePipeHubsWithWaterAccess[0]);
			
			// Look at the second PipeHub only if : adjacent to river, or already have a connected PipeHub, and found a valid PipeHub
			if (adjacentToWater || connectablePipeHubsWithWaterAccess.Count > 0)
				if (connectablePipeHubsWithoutWaterAccess.Count > 0)
					pipeHubsToConnectTo.Add(connectablePipeHubsWithoutWaterAccess[0]);

			return pipeHubsToConnectTo;
		}
		
		/// <summary>
		/// Walks up to Range-1 tiles in each direction. A walk ends at the map edge, at a height
		/// change or at a tile that pipes can't cross; a hub tile is included and also ends the
		/// walk. Example: Range 4 checks distances 1 to 3, so a hub four tiles away is not reached.
		/// </summary>
		private List<Tile> GetTilesInConnectionRange()
		{
			List<Tile> tilesInRange = new List<Tile>();
			
			Vector2Int[] directions = new[]
			{
				new Vector2Int(1, 0), 
				new Vector2Int(-1, 0), 
				new Vector2Int(0, 1), 
				new Vector2Int(0, -1), 
			};

			foreach (Vector2Int dir in directions)
			{
				for (int i = 1; i < Range; i++)
				{
					Tile tile = MapController.Instance.MapState.GetTile(x + i * dir.x, z + i * dir.y);

					if (tile == null || tile.height != Height)
						break;

					if (tile.type == Type.PipeHub)
					{
						tilesInRange.Add(tile);
						break;
					}
					
					if (!PipeAllowedOnTile(tile))
						break;
					
					tilesInRange.Add(tile);
				}
			}
			return tilesInRange;
		}
		
		/// <summary>
		/// Does the same four walks as GetTilesInConnectionRange but stops only at the map edge.
		/// </summary>
		private List<Tile> GetTilesToAddToRange()
		{
			List<Tile> tilesInRange = new List<Tile>();
			
			Vector2Int[] directions = new[]
			{
				new Vector2Int(1, 0), 
				new Vector2Int(-1, 0), 
				new Vector2Int(0, 1), 
				new Vector2Int(0, -1), 
			};

			foreach (Vector2Int dir in directions)
			{
				for (int i = 1; i < Range; i++)
				{
					Tile tile = MapController.Instance.MapState.GetTile(x + i * dir.x, z + i * dir.y);

					if (tile == null)
						break;
					
					tilesInRange.Add(tile);
				}
			}
			return tilesInRange;
		}
		
		/// <summary>
		/// Returns the coordinates strictly between the two hubs when they share a row or column
		/// within Range, and an empty list otherwise; the vector's y holds z. Example: this hub at
		/// (2,2) and the other at (2,5) give step (0,1), and i = 1, 2 yields (2,3) and (2,4).
		/// </summary>
		private List<Vector2Int> GetTilesTowardsHub(PipeHub otherPipeHub)
		{
			List<Vector2Int> pipeCoords = new List<Vector2Int>();
			
			int deltaX = otherPipeHub.x - x;
			int deltaZ = otherPipeHub.z - z;
			
			if ((deltaX == 0 && Math.Abs(deltaZ) <= Range) || (deltaZ == 0 && Math.Abs(deltaX) <= Range))
			{
				int modX = deltaX != 0 ? deltaX / Math.Abs(deltaX) : 0;
				int modZ = deltaZ != 0 ? deltaZ / Math.Abs(deltaZ) : 0;
				
				Vector2Int currentCoord = new Vector2Int(x, z);
				// One of the two deltas is zero here, so the absolute value of their sum is the
				// distance.
				for (int i = 1; i < Math.Abs(deltaX + deltaZ); i++)
				{
					currentCoord += new Vector2Int(modX, modZ);
					pipeCoords.Add(currentCoord);
				}
			}
			return pipeCoords;
		}
	}
}
