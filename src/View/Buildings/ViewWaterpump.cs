/*
 * Arranges a water pump model. An engine goes on a neighbouring tile of buildable land at the same
 * height, and a spout faces a neighbouring tile whose type can spread river and is no higher than
 * the pump. UpdateOnTileChange rebuilds the land candidates and picks a spout. SetPumpDirection
 * and SetSpoutDirection show one pipe bone and one spout bone by shrinking the others, and store
 * each choice as an int rotation. PlaceBuilding turns the chosen land tile into a WaterPumpEngine
 * and writes both rotations to the model, while Start and LoadPump rebuild the visuals from those
 * stored rotations.
 */
using Utils;
 using System.Collections.Generic;
 using Model;
 using Model.Commands;
 using Model.Buildings;
 using Model.Buildings.Interfaces;
 using Model.Buildings.Tier1;
 using UnityEngine;
 using View.Buildings.Interfaces;
 using View.Tiles.Gameplay;
 using Controller;
 using Controller.Map;

namespace View.Buildings
{
	public class ViewWaterpump : MonoBehaviour, ITrackRotation, ICallOnPlace, IUpdateTileOnChange
	{
		/// <summary>
		/// The int values are cast to and from the rotations stored on the model, so reordering the
		/// members changes the meaning of saved rotations.
		/// </summary>
		public enum Direction
		{
			TopLeft = 0,
			TopRight = 1,
			BottomLeft = 2,
			BottomRight = 3
		}

		[SerializeField] private Transform PipeBL, PipeBR, PipeTL, PipeTR;
		[SerializeField] private Transform PumpRoot;
		[SerializeField] private Transform SpoutBL, SpoutBR, SpoutTL, SpoutTR;
		[SerializeField] private Transform WaterFxRoot;

		/// <summary>
		/// Index into _possiblePumpDirections; UpdatePumpDirection advances it.
		/// </summary>
		private int _pumpDirIdx;
		private int _pumpDirRot;
		private int _pumpSpoutRot;

		/// <summary>
		/// Tile that receives the engine; when null, PlaceBuilding does nothing.
		/// </summary>
		private Tile _pumpLandTile;

		private List<System.Tuple<Direction, Tile>> _possiblePumpDirections;

		ViewBuilding _viewBuilding;

		void Awake()
		{
			_possiblePumpDirections = new List<System.Tuple<Direction, Tile>>();
			_viewBuilding = GetComponent<ViewBuilding>();
		}

		void Start()
		{
			_pumpDirRot = ((IRotatable)_viewBuilding.UnderlyingBuilding).GetRotation();
			// Passing a null tile clears _pumpLandTile, so a restored pump gets no new engine from
			// PlaceBuilding.
			SetPumpDirection(new System.Tuple<Direction, Tile>((Direction)_pumpDirRot, null));

			_pumpSpoutRot = ((WaterPump)_viewBuilding.UnderlyingBuilding).spoutRotation;
			SetSpoutDirection((Direction)_pumpSpoutRot);
		}

		public void UpdateOnTileChange(GameplayTile gameplayTile)
		{
			UpdatePumpAndSpoutDirectionsFromTile(gameplayTile);
		}

		void UpdatePumpAndSpoutDirectionsFromTile(GameplayTile tile)
		{
			// The model Tile at the same coordinates is used for the land candidates, and the
			// first candidate is selected.
			UpdatePossiblePumpDirectionsFromTile(MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z));
			_pumpDirIdx = 0;
			AssignPump();
			UpdateSpoutDirectionFromTile(tile);
		}

		public void LoadPump()
		{
			_pumpDirRot = ((IRotatable)_viewBuilding.UnderlyingBuilding).GetRotation();
			SetPumpDirection(new System.Tuple<Direction, Tile>((Direction)_pumpDirRot, null));

			_pumpSpoutRot = ((WaterPump)_viewBuilding.UnderlyingBuilding).spoutRotation;
			SetSpoutDirection((Direction)_pumpSpoutRot);
		}

		public void PlaceBuilding(bool isLoadingFromSave)
		{
			if ( _pumpLandTile != null )
			{
				// The command changes the chosen land tile to a WaterPumpEngine; afterwards both
				// rotations are written to the building model.
				Command command = new Command(
					new List<Delta>
					{
					
						new Delta(
							MonoSingleton<MapController>.Instance.MapState.GetTile(_pumpLandTile.x, _pumpLandTile.z),
							Type.WaterPumpEngine)

					}
				);

				MonoSingleton<GameController>.Instance.ExecuteCommand(command);

				((IRotatable)_viewBuilding.UnderlyingBuilding).SetRotation(_pumpDirRot);
				((WaterPump)_viewBuilding.UnderlyingBuilding).spoutRotation = _pumpSpoutRot;
			}
		}

		void UpdatePossiblePumpDirectionsFromTile(Tile tile)
		{
			// A null tile leaves the previous candidate list in place.
			if ( tile == null )
			{
				return;
			}

			_possiblePumpDirections = new List<System.Tuple<Direction, Tile>>();

			// Neighbours are checked in this order: (0,-1) BottomRight, (-1,0) BottomLeft, (0,1)
			// TopLeft, (1,0) TopRight. Each qualifying neighbour is added, so there can be zero to
			// four candidates.
			Tile t = tile.GetNeighbourInDir(0, -1);
			if ( t != null && !t.type.CanSpreadRiver() && t.type.IsBuildableLand() && t.height == tile.height )
			{
				_possiblePumpDirections.Add(
					new System.Tuple<Direction, Tile>(
						Direction.BottomRight, 
						t));
			}

			t = tile.GetNeighbourInDir(-1, 0);
			if ( t != null && !t.type.CanSpreadRiver() && t.type.IsBuildableLand() && t.height == tile.height )
			{
				_possiblePumpDirections.Add(
					new System.Tuple<Direction, Tile>(
						Direction.BottomLeft, 
						t));
			}

			t = tile.GetNeighbourInDir(0, 1);
			if ( t != null && !t.type.CanSpreadRiver() && t.type.IsBuildableLand() && t.height == tile.height )
			{
				_possiblePumpDirections.Add(
					new System.Tuple<Direction, Tile>(
						Direction.TopLeft, 
						t));
			}

			t = tile.GetNeighbourInDir(1, 0);
			if ( t != null && !t.type.CanSpreadRiver() && t.type.IsBuildableLand() && t.height == tile.height )
			{
				_possiblePumpDirections.Add(
					new System.Tuple<Direction, Tile>(
						Direction.TopRight, 
						t));
			}
		}
		
		void UpdatePumpDirection()
		{
			_pumpDirIdx += 1;
			// Wraps to the first candidate; for example, 3 candidates at index 2 wrap to 0.
			if ( _pumpDirIdx >= _possiblePumpDirections.Count )
			{
				_pumpDirIdx = 0;
			}

			AssignPump();
		}

		void AssignPump()
		{
			if ( _possiblePumpDirections.Count > 0)
			{
				SetPumpDirection(_possiblePumpDirections[_pumpDirIdx]);
				return;
			}

			// With no candidates, the pipe faces BottomRight and no land tile is set.
			SetPumpDirection(
					new System.Tuple<Direction, Tile>(
						Direction.BottomRight, 
						null));
		}

		public void UpdateSpoutDirectionFromTile(GameplayTile tile)
		{
			// The spout takes the first match in the order BottomLeft, BottomRight, TopLeft,
			// TopRight, which differs from the pump order. If nothing matches, the current spout
			// is kept.
			GameplayTile t = tile.GetNeighbourInDir(-1, 0);
			if ( t != null && t.type.CanSpreadRiver() && t.height <= tile.height )
			{
				SetSpoutDirection(Direction.BottomLeft);
				return;
			}

			t = tile.GetNeighbourInDir(0, -1);
			if ( t != null && t.type.CanSpreadRiver() && t.height <= tile.height)
			{
				SetSpoutDirection(Direction.BottomRight);
				return;
			}

			t = tile.GetNeighbourInDir(0, 1);
			if ( t != null && t.type.CanSpreadRiver() && t.height <= tile.height)
			{
				SetSpoutDirection(Direction.TopLeft);
				return;
			}

			t = tile.GetNeighbourInDir(1, 0);
			if ( t != null && t.type.CanSpreadRiver() && t.height <= tile.height)
			{
				SetSpoutDirection(Direction.TopRight);
				return;
			}
		}

		void SetPumpDirection(System.Tuple<Direction, Tile> direction)
		{
			HidePipeBones();

			switch (direction.Item1)
			{
				case Direction.BottomLeft:
					PipeBL.localScale = Vector3.one;
					// PumpRoot is shifted one unit toward the chosen side along local X or Y.
					PumpRoot.localPosition = new Vector3(1f, 0f, 0f);
					break;
				case Direction.BottomRight:
					PipeBR.localScale = Vector3.one;
					PumpRoot.localPosition = new Vector3(0f, -1f, 0f);
					break;
				case Direction.TopLeft:
					PipeTL.localScale = Vector3.one;
					PumpRoot.localPosition = new Vector3(0f, 1f, 0f);
					break;

				case Direction.TopRight:
					PipeTR.localScale = Vector3.one;
					PumpRoot.localPosition = new Vector3(-1f, 0f, 0f);
					break;
			}

			_pumpLandTile = direction.Item2;
			_pumpDirRot = (int)direction.Item1;
		}

		void SetSpoutDirection(Direction direction)
		{
			HideSpoutBones();

			switch( direction )
			{
				case Direction.BottomLeft:
					SpoutBL.localScale = Vector3.one;
					// The water effect turns about Y: 0° for BottomLeft, -90° for BottomRight, 90°
					// for TopLeft and 180° for TopRight.
					WaterFxRoot.localRotation = Quaternion.Euler(0f, 0f, 0f);
					break;
				case Direction.BottomRight:
					SpoutBR.localScale = Vector3.one;
					WaterFxRoot.localRotation = Quaternion.Euler(0f, -90f, 0f);
					break;
				case Direction.TopLeft:
					SpoutTL.localScale = Vector3.one;
					WaterFxRoot.localRotation = Quaternion.Euler(0f, 90f, 0f);
					break;
				case Direction.TopRight:
					SpoutTR.localScale = Vector3.one;
					WaterFxRoot.localRotation = Quaternion.Euler(0f, 180f, 0f);
					break;
			}

			_pumpSpoutRot = (int)direction;
		}

		void HidePipeBones()
		{
			HideBone(PipeTL);
			HideBone(PipeTR);
			HideBone(PipeBL);
			HideBone(PipeBR);
		}

		void HideSpoutBones()
		{
			HideBone(SpoutBL);
			HideBone(SpoutBR);
			HideBone(SpoutTL);
			HideBone(SpoutTR);
		}

		void HideBone(Transform bone)
		{
			// Hidden by near-zero scale; the Set methods restore the chosen bone to a scale of
			// one.
			bone.localScale = Vector3.one * 0.001f;
		}

		public void TrackRotation(IRotatable rotatable)
		{
		}
	}
}
