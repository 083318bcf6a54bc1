/*
 * Models a 2×2 building that touches a river, wetland or existing pipe at one end of a two-cell
 * row or column and runs a straight pipe out of the other end. The rotation chooses which row or
 * column holds those two ends. PlacementCheckAtRootTile tries rotations until one end reaches a
 * source, recording it as PumpCoords. GenerateDeltasForBuilding then lays pipe from a free end,
 * greens a wide strip across each pipe tile and locks every touched coordinate.
 * RunPreCommandPlacementLogic must come after delta generation, because it samples ideal
 * vegetation coordinates from CoordsToLock.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model.Buildings.Interfaces;
using Model.Commands;
using Model.Helpers;
using Model.State;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Model.Buildings.Tier1
{
	[Serializable]
	public class PipeHub2X2 : Building, IRotatable, IHasClimateEffectivenessRange
	{
		/// <summary>
		/// Order in which rotations step: 0, 2, 3, 1, then back to 0. StepRotation moves through
		/// this array rather than adding to rotation.
		/// </summary>
		private readonly int[] _rotationIndices = {0, 2, 3, 1};
		/// <summary>
		/// Last tile of the laid pipe, or the building cell the run leaves from if no tile was
		/// laid; reset to (0,0) on each generation, as is PipeExitCoords.
		/// </summary>
		[NonSerialized] public Vector2Int MaxRangeCoords;
		public Vector2Int PipeExitCoords;
		/// <summary>
		/// Outward tile of the end that matched pipe or river/wetland in the passing placement
		/// check; SourceIsRiver records which of the two it was.
		/// </summary>
		public Vector2Int PumpCoords;
		[NonSerialized] public bool isUndoInstantiated;
		public bool SourceIsRiver;

		private List<Vector2Int> _idealCoords;
		private ClimateEffectivenessRange _climateRange;

		/// <summary>
		/// Half-width of the strip greened across each pipe tile: offsets -8 to 8, which is 17
		/// tiles.
		/// </summary>
		private int _waterRange;
		
		[SerializeField] public List<Vector2Int> attachedPipeCoords;

		/// <summary>
		/// Direction of the last Rotate call, reused when CheckRotations steps through
		/// orientations.
		/// </summary>
		private bool rotateIncrements;

		public PipeHub2X2(int x, int z, BuildingData buildingData) : base(x, z, buildingData)
		{
			_waterRange = 8;
		}

		/// <summary>
		/// Needs buildable, non-ice land with no pipe, plus a same-height river/wetland or pipe
		/// tile within two steps. It checks the four direct neighbours first, where a WaterPump
		/// tile doesn't count as water, and then the four neighbours of each of the eight
		/// surrounding tiles.
		/// </summary>
		public override bool AllowedOnTile(Tile tile)
		{
			// If the tile is next to a river OR a tile that already has a pipe on it
			bool CheckNeighbours()
			{
				foreach (Tile t in tile.Get4Neighbours())
				{
					if (t != null)
						if (t.height == tile.height)
							if (t.type.ContainsRiverOrWetlands() && t.type != Type.WaterPump)
								return true;
							else if (t.isPipe > 0)
								return true;
				}
			
				foreach (Tile twoAway in tile.Get8Neighbours())
					foreach (Tile t in twoAway.Get4Neighbours())
						if (t != null && t != twoAway)
							if (t.height == tile.height)
								if (t.type.ContainsRiverOrWetlands() && twoAway.type != Type.WaterPump)
									return true;
								else if (t.isPipe > 0)
									return true;

				return false;
			}

			return tile.type.IsBuildableLand() && tile.type != Type.Ice && tile.isPipe <= 0 && CheckNeighbours();
		}
	
		/// <summary>
		/// Starts at the free end found by GetCoordsAndDirGrowFrom and lays pipe for up to Range
		/// tiles while CanBecomePipe holds. Each pipe tile keeps its type and gets orientation 1
		/// for a run along z or 2 for a run along x.
		/// </summary>
		public override List<Delta> GenerateDeltasForBuilding()
		{
			_climateRange = ClimateEffectivenessHelper.EvaluateCurrentClimate(BuildingData);

			MapState mapState = MapController.Instance.MapState;
			attachedPipeCoords = new List<Vector2Int>();
			List<Delta> deltas = new List<Delta>();
			var coordsAndDirectionToGrow = GetCoordsAndDirGrowFrom();
			PipeExitCoords = new Vector2Int(0, 0);
			MaxRangeCoords = new Vector2Int(0, 0);

			if (coordsAndDirectionToGrow != null)
			{
				Vector2Int startingCoords = coordsAndDirectionToGrow.Item1;
				PipeExitCoords = startingCoords;
				Vector2Int directionToGrow = coordsAndDirectionToGrow.Item2;
				
				int loopBreak = 0;
				for (; loopBreak < Range; loopBreak++)
				{
					Vector2Int spacingCoord = new Vector2Int(startingCoords.x + directionToGrow.x * loopBreak, startingCoords.y + directionToGrow.y * loopBreak);
					Tile tile = mapState.GetTile(spacingCoord);

					if (tile == null || !CanBecomePipe(tile))
						break;
					
					deltas.Add(new Delta(tile, tile.type, null, null, -99, null, null, true, -98, -1, directionToGrow.x == 0 ? 1 : 2, -1, false,false));
					attachedPipeCoords.Add(spacingCoord);
					
					for (int w = -_waterRange; w <= _waterRange; w++)
					{
						int xMod, zMod;
						
						if (directionToGrow.x == 0) // Only doing one ideal strip along the river, rather than one in each direction (and less prone to switching sides)
						{
							xMod = 1;
							zMod = 0;
						}
						else
						{
							xMod = 0;
							zMod = 1;
						}
						
						// Strip tiles whose type AffectsType accepts become Greenery; off-map
						// tiles are skipped.
						Tile waterTile = mapState.GetTile(tile.x + w * xMod, tile.z + w * zMod);
						if (waterTile != null && AffectsType(waterTile.type))
							deltas.Add(new Delta(waterTile, Type.Greenery, null, null, -99, null, null, true, -98, -1, -1, -1, false, false));
					}
				}

				// loopBreak ends one past the last laid tile, so stepping back gives that tile.
				// Example: with Range 5 and three tiles laid before the fourth fails, loopBreak
				// goes from 3 to 2 and MaxRangeCoords is start + 2·direction. With no tile laid it
				// is start − direction, which is the building cell that end belongs to.
				loopBreak--;
				MaxRangeCoords = new Vector2Int(startingCoords.x + directionToGrow.x * loopBreak, startingCoords.y + directionToGrow.y * loopBreak);
			}
			
			deltas.AddRange(ChangeToBuildingType());

			// Every delta's coordinate is locked, including the building's own footprint from
			// ChangeToBuildingType.
			CoordsToLock = new List<Vector2Int>();
			
			foreach (Delta d in deltas)
				CoordsToLock.Add(new Vector2Int(d.x, d.z));

			return deltas;
		}
		
		/// <summary>
		/// Reads CoordsToLock, so GenerateDeltasForBuilding must run first. Each locked coordinate
		/// has a 20% chance of becoming an ideal vegetation coordinate, so repeated placements
		/// choose different sets.
		/// </summary>
		public override void RunPreCommandPlacementLogic(Command c)
		{
			_idealCoords = new List<Vector2Int>();
			
			foreach (Vector2Int coord in CoordsToLock)
			{
				if (Random.value < 0.2f)
				{
					_idealCoords.Add(coord);
					GameController.Instance.GameState.climateState.mapData.AddToIdealVegetationCoords(coord);
				}
			}
		}
		
		public override void RunOnUndoInstantiationLogic()
		{
			base.RunOnUndoInstantiationLogic();
			isUndoInstantiated = true;
		}
				
		/// <summary>
		/// Pipe may cross buildable land or rock at the root tile's height that holds no pipe yet.
		/// </summary>
		private bool CanBecomePipe(Tile tile)
		{
			// Is it a valid tile
			if (tile.type.IsBuildableLand() || tile.type == Type.Rock)
				// Is it at the right height
				if (tile.height == RootTile.height)
					// Doesn't already have a pipe on it
					return tile.isPipe == 0;

			return false;
		}
		
		/// <summary>
		/// Checks the current rotation's two end cells in local order (0,0), (0,1), (1,0), (1,1).
		/// It returns the first outward tile that is on the map, free of pipe and not river or
		/// wetland, with the outward step as the direction. An end matched to river or wetland
		/// during placement fails these checks; with no qualifying end it returns null.
		/// </summary>
		private Tuple<Vector2Int, Vector2Int> GetCoordsAndDirGrowFrom()
		{
			
			for (int bottomPipe = 0; bottomPipe < 2; bottomPipe++)
			{
				for (int leftPipe = 0; leftPipe < 2; leftPipe++)
				{
					var pipeDelta = GetPipeDeltasForLocalCellForRotation(bottomPipe, leftPipe);
					
					if (pipeDelta != null)
					{
						Tile tileToCheck = MapController.Instance.MapState.GetTile(x + bottomPipe + pipeDelta.Value.x, z + leftPipe + pipeDelta.Value.y);
					
						if (tileToCheck != null && tileToCheck.isPipe <= 0 && !tileToCheck.type.ContainsRiverOrWetlands())
						{
							return new Tuple<Vector2Int, Vector2Int>(new Vector2Int(x + bottomPipe + pipeDelta.Value.x, z + leftPipe + pipeDelta.Value.y), pipeDelta.Value);
						}
					}
				}
			}
			
			return null;
		}
		
		public override bool PlacementCheckAtRootTile()
		{
			return CheckRotations();
		}
		
		/// <summary>
		/// Tries the current rotation and then two more steps in the last Rotate direction, three
		/// orientations in all. A passing rotation is kept; otherwise the original rotation is
		/// restored.
		/// </summary>
		private bool CheckRotations()
		{
			int originalRotation = rotation;

			if (PlacementCheckAtTile(RootTile))
				return true;
		
			for (int i = 0; i < 2; i++)
			{
				StepRotation(rotateIncrements);
				rotation = MathUtils.Wrap(rotation, 0, 3);

				if (PlacementCheckAtTile(RootTile))
					return true;
			}

			rotation = originalRotation;
			return false;
		}
		
		/// <summary>
		/// Succeeds when an end cell's outward tile is pipe or river/wetland and not a WaterPump.
		/// It records that tile as PumpCoords and whether it was water.
		/// </summary>
		private bool PlacementCheckAtTile(Tile tile)
		{
			for (int bottomPipe = 0; bottomPipe < 2; bottomPipe++)
			{
				for (int leftPipe = 0; leftPipe < 2; leftPipe++)
				{
					var pipeDelta = GetPipeDeltasForLocalCellForRotation(bottomPipe, leftPipe);

					if (pipeDelta != null)
					{
						Tile tileToCheck = MapController.Instance.MapState.GetTile(tile.x + bottomPipe + pipeDelta.Value.x, tile.z + leftPipe + pipeDelta.Value.y);

						if (IsPipeOrRiver(tileToCheck) && tileToCheck.type != Type.WaterPump)
						{
							SourceIsRiver = tileToCheck.type.ContainsRiverOrWetlands();
							PumpCoords = new Vector2Int(tileToCheck.x, tileToCheck.z);
							return true;
						}
					}
				}
			}

			return false;
		}
		
		private bool IsPipeOrRiver(Tile tile)
		{
			return tile != null && (tile.isPipe > 0 || tile.type.ContainsRiverOrWetlands());
		}
		
		/// <summary>
		/// isPipe 1 marks a run along z, so a tile sharing its x counts as parallel; isPipe 2 marks
		/// a run along x and is matched on z.
		/// </summary>
		private bool IsPipeParallelTo(Tile pipeTile, Tile checkTile)
		{
			if (pipeTile.isPipe <= 0)
				return false;
			
			if (pipeTile.isPipe == 1 && checkTile.x == pipeTile.x)
				return true;
			
			if (pipeTile.isPipe == 2 && checkTile.z == pipeTile.z)
				return true;

			return false;
		}
		
		/// <summary>
		/// Maps a local cell of the 2×2 footprint to its outward step. Rotation 0 uses the bottom
		/// row exiting along ±x, 1 the left column along ±z, 2 the top row along ±x and 3 the right
		/// column along ±z; any other cell or rotation gives null.
		/// </summary>
		private Vector2Int? GetPipeDeltasForLocalCellForRotation(int localX, int localZ)
		{
			switch (rotation)
			{
				case 0:
					if (localX == 0 && localZ == 0) return new Vector2Int(-1, 0);
					if (localX == 1 && localZ == 0) return new Vector2Int(1, 0);
					break;
				case 1:
					if (localX == 0 && localZ == 0) return new Vector2Int(0, -1);
					if (localX == 0 && localZ == 1) return new Vector2Int(0, 1);
					break;
				case 2:
					if (localX == 0 && localZ == 1) return new Vector2Int(-1, 0);
					if (localX == 1 && localZ == 1) return new Vector2Int(1, 0);
					break;
				case 3:
					if (localX == 1 && localZ == 0) return new Vector2Int(0, -1);
					if (localX == 1 && localZ == 1) return new Vector2Int(0, 1);
					break;
			}

			return null;
		}
		
		/// <summary>
		/// Steps through the 0, 2, 3, 1 cycle and records the direction for CheckRotations.
		/// </summary>
		public void Rotate(bool backwards = false)
		{
			if (backwards)
			{
				StepRotation(false);
				rotateIncrements = false;
				
				if (rotation < 0)
					rotation = 3;
			}
			else
			{
				StepRotation(true);
				rotateIncrements = true;
				
				if (rotation > 3)
					rotation = 0;
			}
		}
		
		private void StepRotation(bool increment)
		{
			int index = _rotationIndices.IndexOf(rotation);

			if (increment)
				index++;
			else
				index--;

			index = MathUtils.WrapIndex(index, 4);
			rotation = _rotationIndices[index];
		}
		
		public void SetRotation(int newRotation)
		{
			rotation = Mathf.Clamp(newRotation, 0, 5);
		}

		public int GetRotation()
		{
			return rotation;
		}

		/// <summary>
		/// Clears the pipe flag on each tile this building laid.
		/// </summary>
		public override void RunWhenRemovedPlacementLogic()
		{
			base.RunWhenRemovedPlacementLogic();
			MapState mapState = MapController.Instance.MapState;
			foreach (Vector2Int coord in attachedPipeCoords)
				mapState.GetTile(coord).isPipe = 0;
		}

		/// <summary>
		/// The climate doesn't change this building's reach, so every range gives its own deltas.
		/// </summary>
		public List<Delta> CalcDeltasForClimateRange(ClimateEffectivenessRange climateRange) => GenerateDeltasForBuilding();

		/// <summary>
		/// Null until RunPreCommandPlacementLogic runs, just as ClimateRange is unset until
		/// GenerateDeltasForBuilding runs.
		/// </summary>
		public List<Vector2Int> IdealCoords => _idealCoords;
		public ClimateEffectivenessRange ClimateRange => _climateRange;
	}
}
