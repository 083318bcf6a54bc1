/*
 * Runs a two-step power: the player first picks an undersea dredger that still has dredges left,
 * then clicks a shallow water tile that its linked monorail pylons cover. PollInput moves through
 * the steps using interactionMode. On confirm, GetDredgeDeltas builds a random, seeded flood fill
 * that turns tiles into Wasteland, and it also lowers the ocean tiles in a circle around the
 * dredger. Those changes run at once as one command. A monorail vehicle then travels the pylon
 * path, and when it arrives CreateDredgedEarth plays the effects and pays the cost. The highlight
 * methods reuse the same circle and fill code for the preview.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Lib.Powers.Interfaces;
using Model;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Buildings.Tier1;
using View.Effects;
using View.Effects.TileAnims;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace Lib.Powers;

public class Dredge : Power, IHasAffectedHighlight, IHasNegativeHighlight
{
	/// <summary>
	/// Sent with the vehicle and handed back to CreateDredgedEarth as a boxed object. The callback
	/// therefore reads the target, the locked tiles and the dredger from here, not from fields that
	/// SelectPower and DeselectPower reset.
	/// </summary>
	private struct DredgeCommand
	{
		public HashSet<Vector2Int> LockCoords;

		public Vector2Int TargetPosition;

		public UnderseaDredger SourceDredger;
	}

	public enum InteractionMode
	{
		SelectingBuilding,
		ChoosingDredgeTarget
	}

	[SerializeField]
	private string selectDredgerStringKey;

	[SerializeField]
	private string placeEarthStringKey;

	[SerializeField]
	private MonorailVehicle monorailVehiclePrefab;

	private ViewBuilding _hitBuilding;

	private MonorailPylon _startingPylon;

	private MonorailPylon _endingPylon;

	private HashSet<Tile> _possibleTiles;

	/// <summary>
	/// Fill budget. Each filled tile costs its depth, which is 1 or 2, because TileHeightCheck
	/// accepts only heights -1 and -2.
	/// </summary>
	private int _targetFill = 145;

	private Vector2Int _targetPlaceCoords;

	public InteractionMode interactionMode;

	/// <summary>
	/// Radius around the clicked tile, in tiles, that the flood fill may reach.
	/// </summary>
	private int _maxRad = 10;

	/// <summary>
	/// Computed once per mode and cleared by EnableNextInteraction and SetValuesToNull, so the
	/// highlight is rebuilt after each mode change.
	/// </summary>
	private HashSet<GameplayTile> _cachedHighlight;

	private List<Delta> _dredgeDeltas;

	private UnderseaDredger _selectedDredger;

	public ViewBuilding HitBuilding => _hitBuilding;

	public UnderseaDredger SelectedDredger => _selectedDredger;

	public override void PollInput()
	{
		// The first poll after the power becomes not ready only sets it ready, so clicks take
		// effect from the next poll on.
		if (!IsReady)
		{
			SetReady(true);
			return;
		}
		_hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtCursor();
		switch (interactionMode)
		{
		case InteractionMode.SelectingBuilding:
		{
			if (_hitBuilding)
			{
				// Resets the tint of the building hovered last frame before the hover is found
				// again.
				MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, _hitBuilding);
				_hitBuilding = null;
			}
			if (_hitTile != null && _hitTile.type == Type.UnderseaDredger)
			{
				_hitBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(_hitTile);
			}
			if (_hitBuilding == null)
			{
				// Fallback: a raycast against the activatable-building layer lets the player hover
				// the dredger model itself, and the view is found through the collider's parents.
				if (Physics.Raycast(Camera.main.ScreenPointToRay(MonoSingleton<ControlsHandler>.Instance.GetMousePosition()), out var hitInfo, 1000f, LayerMasks.ActivatableBuilidng))
				{
					ViewUnderseaDredger dredgerView = hitInfo.collider.GetComponentInParent<ViewUnderseaDredger>();
					if (dredgerView)
					{
						_hitBuilding = dredgerView.GetComponent<ViewBuilding>();
					}
				}
			}
			if (_hitBuilding)
			{
				MonoSingleton<UIHandler>.Instance.HideTextAboveCursor();
				Building underlyingBuilding = _hitBuilding.UnderlyingBuilding;
				// A dredger with no dredges left turns red, and the break skips click handling, so
				// it can't be chosen.
				if (((UnderseaDredger)underlyingBuilding).GetRemainingDredgeCount() <= 0)
				{
					MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.red, _hitBuilding);
					break;
				}
				MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.green, _hitBuilding);
				if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
				{
					// The same building is cast to both MonorailPylon and UnderseaDredger, so an
					// UnderseaDredger must also be a MonorailPylon.
					_startingPylon = (MonorailPylon)underlyingBuilding;
					_selectedDredger = (UnderseaDredger)underlyingBuilding;
					_possibleTiles = new HashSet<Tile>();
					// Candidates are the tiles covered by every pylon reachable from this dredger,
					// kept only if their type can be filled and their height is -1 or -2.
					foreach (Tile coveredTile in _startingPylon.GetTilesCoveredByPylons(_startingPylon.GetPathablePylons()))
					{
						if (TileTypeCheck(coveredTile) && TileHeightCheck(coveredTile))
						{
							_possibleTiles.Add(coveredTile);
						}
					}
					MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, _hitBuilding);
					_hitBuilding = null;
					MonoSingleton<PreviewHandler>.Instance.HideEffectPreviews(this);
					// The switch to ChoosingDredgeTarget waits 0.1 s. Invoke finds the method by
					// its string name, so renaming EnableNextInteraction breaks this call.
					Invoke("EnableNextInteraction", 0.1f);
				}
			}
			else
			{
				MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(selectDredgerStringKey, "");
			}
			break;
		}
		case InteractionMode.ChoosingDredgeTarget:
			// A click counts only when the cursor tile is one of the candidates.
			if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick() && _hitTile != null && _possibleTiles.Contains(_hitTile.UnderlyingTile))
			{
				if (_selectedDredger != null)
				{
					_targetPlaceCoords = new Vector2Int(_hitTile.X, _hitTile.Z);
					_dredgeDeltas = GetDredgeDeltas();
					CreateMonorailVehicle();
					// Shakes the camera only if the climate tracks geological stability and no
					// earthquake has played yet. For example, a stability of 300 gives amplitude
					// (1 - 0.3) * 10 = 7 and a duration of 0.7 s. A stability of 1000 gives no
					// shake.
					if (MonoSingleton<GameController>.Instance.GameState.climateState.HasClimateParameter(ClimateParameter.GeologicalStability) && !MonoSingleton<GameController>.Instance.GameState.climateState.hasPlayedEarthquake)
					{
						float geologicalStability = MonoSingleton<GameController>.Instance.GameState.climateState.ClimateParameters[ClimateParameter.GeologicalStability];
						float amplitude = (1f - geologicalStability * 0.001f) * 10f;
						float shakeDuration = 1f - geologicalStability * 0.001f;
						MonoSingleton<CameraShake>.Instance.PlayOneShot(shakeDuration, amplitude);
					}
				}
				MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
			}
			break;
		}
	}

	/// <summary>
	/// The terrain command runs right away, before the vehicle arrives. Every delta tile is locked
	/// in MapSyncController, and its coordinates travel with the vehicle for the arrival animation.
	/// </summary>
	private void CreateMonorailVehicle()
	{
		GameplayTile startTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_startingPylon.x, _startingPylon.z);
		GameplayTile targetTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_targetPlaceCoords.x, _targetPlaceCoords.y);
		List<MonorailPylon> path = MonorailVehicle.GetPath(startTile, targetTile, _startingPylon.GetPathablePylons());
		ViewBuilding startPylonView = MonoSingleton<MapController>.Instance.GetViewBuildingAt(startTile);
		MonorailVehicle monorailVehicle = Instantiate(monorailVehiclePrefab, startPylonView.powerCablePoint.position, Quaternion.identity);
		// Each dredge lowers geological stability by 35 through the command's climate impact.
		Command command = new Command(_dredgeDeltas)
		{
			isPlayerCommand = true,
			ClimateImpact = new ClimateImpact
			{
				climateImpacts = new List<ClimateImpact.ClimatePair>
				{
					new ClimateImpact.ClimatePair
					{
						climateParameter = ClimateParameter.GeologicalStability,
						f = -35f
					}
				}
			}
		};
		MonoSingleton<GameController>.Instance.ExecuteCommand(command);
		MonoSingleton<UIHandler>.Instance.undoButton.Show();
		HashSet<Vector2Int> lockCoords = new HashSet<Vector2Int>();
		foreach (Delta delta in _dredgeDeltas)
		{
			MonoSingleton<MapSyncController>.Instance.LockTile(delta.x, delta.z);
			lockCoords.Add(new Vector2Int(delta.x, delta.z));
		}
		DredgeCommand infoObject = default(DredgeCommand);
		infoObject.LockCoords = lockCoords;
		infoObject.TargetPosition = _targetPlaceCoords;
		infoObject.SourceDredger = _selectedDredger;
		monorailVehicle.MoveAlongPath(path, infoObject, CreateDredgedEarth);
	}

	/// <summary>
	/// Called when the vehicle reaches the end of its path. The cost is paid here, on arrival, not
	/// on the click.
	/// </summary>
	private void CreateDredgedEarth(MonorailVehicle vehicle, MonorailPylon endingPylon, object infoObject)
	{
		DredgeCommand dredgeCommand = (DredgeCommand)infoObject;
		Vector3 position = vehicle.transform.position;
		GameplayTile gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(dredgeCommand.TargetPosition.x, dredgeCommand.TargetPosition.y);
		MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(position, gameplayTile.GetSurfacePosition());
		TileAnimCircleTween.CreateTileWaveOutwards(dredgeCommand.TargetPosition, dredgeCommand.LockCoords);
		MonoSingleton<MapSyncController>.Instance.ManuallySyncBuildingTiles(dredgeCommand.SourceDredger, isUndo: false);
		PayCost();
		vehicle.RemoveVehicle();
	}

	private void EnableNextInteraction()
	{
		// Clearing the cache makes GetHighlightTiles rebuild for the new mode from _possibleTiles.
		_cachedHighlight = null;
		interactionMode = InteractionMode.ChoosingDredgeTarget;
	}

	public override HashSet<GameplayTile> GetHighlightTiles()
	{
		// In ChoosingDredgeTarget, _possibleTiles must already be set, which the selection click
		// does before this mode begins.
		if (_cachedHighlight != null)
		{
			return _cachedHighlight;
		}
		_cachedHighlight = new HashSet<GameplayTile>();
		switch (interactionMode)
		{
		case InteractionMode.SelectingBuilding:
		{
			foreach (GameplayTile dredgerTile in MonoSingleton<MapController>.Instance.GetGameplayTilesOfType(Type.UnderseaDredger))
			{
				if (((UnderseaDredger)dredgerTile.Building.UnderlyingBuilding).GetRemainingDredgeCount() > 0)
				{
					_cachedHighlight.Add(dredgerTile);
				}
			}
			break;
		}
		case InteractionMode.ChoosingDredgeTarget:
		{
			foreach (Tile possibleTile in _possibleTiles)
			{
				_cachedHighlight.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(possibleTile.x, possibleTile.z));
			}
			break;
		}
		}
		return _cachedHighlight;
	}

	public HashSet<GameplayTile> GetAffectedHighlightTiles()
	{
		if (interactionMode == InteractionMode.ChoosingDredgeTarget)
		{
			// The affected highlight shows only fill tiles that lie outside the dredge circle,
			// because circle tiles appear as the negative highlight instead. GetDredgeDeltas runs
			// on every call and also updates the cursor text.
			HashSet<GameplayTile> dredgeCircle = CalculateDredgeCircle();
			if (_hitTile != null && _possibleTiles.Contains(_hitTile.UnderlyingTile))
			{
				HashSet<GameplayTile> fillTiles = new HashSet<GameplayTile>();
				foreach (Delta dredgeDelta in GetDredgeDeltas())
				{
					if (!dredgeCircle.Contains(MonoSingleton<MapController>.Instance.GetGameplayTile(dredgeDelta.x, dredgeDelta.z)))
					{
						fillTiles.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(dredgeDelta.x, dredgeDelta.z));
					}
				}
				return fillTiles;
			}
			MonoSingleton<UIHandler>.Instance.HideTextAboveCursor();
		}
		return null;
	}

	public HashSet<GameplayTile> GetNegativeHighlightTiles()
	{
		if (interactionMode == InteractionMode.ChoosingDredgeTarget)
		{
			return CalculateDredgeCircle();
		}
		return null;
	}

	private HashSet<GameplayTile> CalculateDredgeCircle()
	{
		HashSet<GameplayTile> circleTiles = new HashSet<GameplayTile>();
		// The radius equals the dredger's remaining dredge count, centred on the tile one step up
		// in both x and z from the dredger. Only ocean, dirty ocean and dredger tiles are kept.
		// _selectedDredger must not be null.
		List<GameplayTile> tilesInCircle = GetTilesInCircle(_selectedDredger.GetRemainingDredgeCount(), MonoSingleton<MapController>.Instance.GetGameplayTile(_selectedDredger.x + 1, _selectedDredger.z + 1));
		foreach (GameplayTile tile in tilesInCircle)
		{
			if (tile.type == Type.DirtyOcean || tile.type == Type.Ocean || tile.type == Type.UnderseaDredger)
			{
				circleTiles.Add(tile);
			}
		}
		return circleTiles;
	}

	private List<Delta> GetDredgeDeltas()
	{
		List<Delta> deltas = new List<Delta>();
		// If there is no valid target, this returns an empty list and hides the cursor text.
		if (_hitTile == null)
		{
			MonoSingleton<UIHandler>.Instance.HideTextAboveCursor();
			return deltas;
		}
		if (!_possibleTiles.Contains(_hitTile.UnderlyingTile))
		{
			MonoSingleton<UIHandler>.Instance.HideTextAboveCursor();
			return deltas;
		}
		HashSet<GameplayTile> dredgeCircle = CalculateDredgeCircle();
		Queue<Tile> queue = new Queue<Tile>();
		queue.Enqueue(_hitTile.UnderlyingTile);
		int dequeuesLeft = 1000;
		int targetFill = _targetFill;
		HashSet<Tile> handledTiles = new HashSet<Tile>();
		// Seeded from the target tile, so the preview and the confirmed click build the same
		// shape. For tile (4, 7) the seed is (713 + 4) * 31 + 7 = 22234.
		System.Random random = new System.Random(GetSeedForTile(_hitTile.UnderlyingTile));
		while (targetFill > 0 && queue.Count > 0)
		{
			Tile tile = queue.Dequeue();
			bool isFillableType = TileTypeCheck(tile);
			bool isShallow = TileHeightCheck(tile);
			bool wasHandled = handledTiles.Contains(tile);
			bool isInRange = CartesianUtils.IsPointInsideCircle(_hitTile.X, _hitTile.Z, tile.x, tile.z, _maxRad);
			bool isInDredgeCircle = dredgeCircle.Contains(MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z));
			// A tile that fails any check is dropped without queueing its neighbours. The fill
			// therefore stops at land, deep water, a radius of 10, or the dredge circle.
			if (isFillableType && isShallow && !wasHandled && isInRange && !isInDredgeCircle)
			{
				int depth = -tile.height;
				deltas.Add(new Delta(tile, Type.Wasteland, null, null, 0, null, null, shouldUpdateTile: true, -98));
				handledTiles.Add(tile);
				// depth is minus the tile's height, so deeper tiles use more of the budget. With
				// _targetFill 145, filling 70 tiles of height -2 leaves 5.
				targetFill -= depth;
				foreach (Tile neighbour in tile.Get4Neighbours())
				{
					// Each neighbour not already queued is added with a 90% chance. A tile can be
					// queued again after it is dequeued, and handledTiles stops it from being
					// filled twice.
					if (!queue.Contains(neighbour) && random.NextDouble() < 0.9)
					{
						queue.Enqueue(neighbour);
					}
				}
			}
			dequeuesLeft--;
			// The cap counts every dequeue, including rejected tiles, so at most 1000 tiles are
			// examined.
			if (dequeuesLeft < 0)
			{
				UnityEngine.Debug.LogError("Infinite loop in dredge logic");
				break;
			}
		}
		// The count shown covers only the filled tiles, because the circle deltas are added
		// afterwards.
		MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(placeEarthStringKey, " " + deltas.Count);
		foreach (GameplayTile circleTile in dredgeCircle)
		{
			Tile underlyingTile = circleTile.UnderlyingTile;
			// Every circle tile keeps its type and is lowered by one height step.
			deltas.Add(new Delta(underlyingTile, underlyingTile.type, null, null, underlyingTile.height - 1, null, null, shouldUpdateTile: true, -98));
		}
		return deltas;
	}

	private bool TileTypeCheck(Tile tile)
	{
		// Fillable types are ocean, dirty ocean, concrete, concrete in clean water, and the three
		// rubble variants.
		if (tile.type != Type.DirtyOcean && tile.type != Type.Concrete && tile.type != Type.Ocean && tile.type != Type.ConcreteCleanWater && tile.type != Type.Rubble && tile.type != Type.RubbleCleanWater)
		{
			return tile.type == Type.RubbleLagoon;
		}
		return true;
	}

	private bool TileHeightCheck(Tile tile)
	{
		if (tile.height < 0)
		{
			return tile.height > -3;
		}
		return false;
	}

	private int GetRoundedRadiusFromArea(int area)
	{
		// For example, an area of 314 gives sqrt(314 / π) ≈ 10, so the radius is 10.
		return Mathf.RoundToInt(Mathf.Sqrt(area / (float)Math.PI));
	}

	private int GetAreaFromRadius(int rad)
	{
		// Inverse of the area-to-radius conversion: a radius of 10 gives round(π * 100) = 314.
		return Mathf.RoundToInt((float)Math.PI * Mathf.Pow(rad, 2f));
	}

	public override void SelectPower()
	{
		// Each selection starts from cleared state in SelectingBuilding mode.
		base.SelectPower();
		SetValuesToNull();
		interactionMode = InteractionMode.SelectingBuilding;
		MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(selectDredgerStringKey, "");
		MonoSingleton<UIHandler>.Instance.ShowDredgeLimitIndicators();
	}

	public override void DeselectPower()
	{
		base.DeselectPower();
		SetValuesToNull();
		MonoSingleton<UIHandler>.Instance.HideTextAboveCursor();
		MonoSingleton<UIHandler>.Instance.HideBuildingStatusIndicators();
	}

	private void SetValuesToNull()
	{
		// Clears all per-use state, including the inherited _hitTile, so nothing from an earlier
		// use carries over.
		_hitBuilding = null;
		_selectedDredger = null;
		_cachedHighlight = null;
		_dredgeDeltas = null;
		_startingPylon = null;
		_endingPylon = null;
		_possibleTiles = null;
		_targetPlaceCoords = default(Vector2Int);
		_hitTile = null;
	}

	private int GetSeedForTile(Tile tile)
	{
		return (23 * 31 + tile.x) * 31 + tile.z;
	}
}
