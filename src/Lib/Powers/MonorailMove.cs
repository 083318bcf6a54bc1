/*
 * Relocates a building by carrying it along the monorail pylon network, in two steps. While
 * selecting, PollInput finds the tile under the mouse or touch point and tints a recyclable
 * building green when a pylon-type building covers its tile. A click (mouse) or
 * TriggerPowerFunction (touch) then runs DoPowerMovePlacement, which records the start pylon and
 * the building and limits the next placement to tiles the reachable pylons cover. After 0.1
 * seconds the mode becomes placing, and SelectNewBuildingLocation computes the path, hides the old
 * building and, one second later, sends a vehicle whose arrival callback PlaceNewBuilding does the
 * real recycle, placement and payment. These steps share the private fields, so they must run in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Menus;
using Model;
using Model.Buildings;
using Model.Buildings.Tier2;
using Model.Commands;
using Model.Helpers;
using Model.State;
using Framework;
using SoundManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using View.UiHelpers;
using Type = Model.Type;

namespace Lib.Powers
{
  public class MonorailMove : Power
  {
    /// <summary>
    /// True only in touch mode, so the blue and green tints set by this power are left in place
    /// there.
    /// </summary>
    public override bool SkipBuildingHighlightReset => MonoSingleton<SelectionHandler>.Instance.IsInTouchMode;
    public override bool CancelOnBuildingReSelect => false;
    public override bool UpdateTouchUILabelWithPowerInteractions => true;

    [SerializeField] private MonorailVehicle monorailVehiclePrefab;
    [SerializeField] private GameObject highlightPrefab;

    /// <summary>
    /// A tile qualifies only if GetBuildingOfTypeInRange finds one of these around it; the building
    /// found is later cast to MonorailPylon in DoPowerMovePlacement.
    /// </summary>
    private static readonly Type[] pylonTypes = 
    {
      Type.MonorailPylon, 
      Type.MonorailRecyclerStation, 
      Type.RecyclingBeacon,
      Type.UnderseaDredger,
    };

    /// <summary>
    /// Set in DoPowerMovePlacement, hidden by RecycleBuilding, and removed from the model only in
    /// PlaceNewBuilding.
    /// </summary>
    private ViewBuilding _buildingToMove;
    private GameplayTile _targetPosition;
    private int _targetRotation;
    /// <summary>
    /// Route from MonorailVehicle.GetPath; its first entry becomes _endingPylon, and the vehicle
    /// follows the whole list.
    /// </summary>
    private List<MonorailPylon> _path;
    private MonorailPylon _startingPylon;
    private MonorailPylon _endingPylon;
    /// <summary>
    /// The building currently tinted green; PollInput turns it back to white on every poll before
    /// testing the tile again.
    /// </summary>
    private ViewBuilding _hitBuilding;
    /// <summary>
    /// Refreshed on every selecting-mode poll from the hovered tile; TriggerPowerFunction and
    /// DoPowerMovePlacement read the last value.
    /// </summary>
    private Building selectedPylon;
    private bool isHittingValidBuilding;

    public enum InteractionMode
    {
      SelectingBuilding = 0,
      PlacingBuilding = 1,
    }

    /// <summary>
    /// Starts at SelectingBuilding, moves to PlacingBuilding through EnableNextInteraction, and
    /// goes back in DeselectPower.
    /// </summary>
    public InteractionMode interactionMode = InteractionMode.SelectingBuilding;
    /// <summary>
    /// Filled only in touch mode when the power is selected; emptied by ResetBuildingHighlights.
    /// </summary>
    private List<ViewBuilding> validBuildings = new();
    private GameObject _highlight;
    private HashSet<GameplayTile> hilightTileHashSet = new();

    public override string PowerLabel => GetPowerLabel();
    public override string PowerActionName => "Move";

    /// <summary>
    /// In selecting mode, merges a filled circle around every monorail node, with radius Range / 2
    /// using integer division (Range 7 gives radius 3); the set removes the overlaps. In placing
    /// mode the set comes back empty.
    /// </summary>
    public override HashSet<GameplayTile> GetHighlightTiles()
    {
      HashSet<GameplayTile> hilightTileHashSet = new HashSet<GameplayTile>();

      if (interactionMode == InteractionMode.SelectingBuilding)
      {
        foreach (ViewBuilding building in MonoSingleton<MapController>.Instance.Buildings)
        {
          if (building.type.IsMonorailNode())
          {
            List<GameplayTile> tiles = GetTilesInCircle(building.UnderlyingBuilding.Range / 2, MonoSingleton<MapController>.Instance.GetGameplayTile(building.UnderlyingBuilding.x, building.UnderlyingBuilding.z));
            
            foreach (GameplayTile tile in tiles)
            {
              hilightTileHashSet.Add(tile);
            }
          }
        }
      }

      return hilightTileHashSet;
    }

    public override void PollInput()
    {
      // The first poll after the power is selected or re-armed only sets ready, so input is acted
      // on from the next poll.
      if (IsReady)
      {
        _hitTile = GetHitTile();

        if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
        {
          // The touch marker is made once and reused; DeselectPower destroys it, and Unity's null
          // check then makes it be created again.
          if (_highlight == null)
          {
            _highlight = Instantiate(highlightPrefab);
          }

          if (_hitTile != null)
          {
            _highlight.transform.position = _hitTile.transform.position;
          }

          // When the pointer is off the map, the marker snaps to the rounded ground raycast point
          // instead; GetOutOfBoundsGroundPosition reports this position.
          if (MonoSingleton<SelectionHandler>.Instance.UpdatePositionOutOfBounds())
          {

            Vector3 position = GetOutOfBoundsHit(MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset);
            _highlight.transform.position = position;
          }
        }

        // Clearing the previous tint first means at most one building stays green, the one hovered
        // on this poll.
        if (_hitBuilding)
        {
          MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, _hitBuilding);
          _hitBuilding = null;
        }

        if (interactionMode == InteractionMode.SelectingBuilding && _hitTile != null)
        {
          var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(_hitTile.X, _hitTile.Z);
          selectedPylon = tile.GetBuildingOfTypeInRange(pylonTypes);

          // All three must hold: a recyclable tile type, not a dredger, and a pylon-type building
          // in range.
          if (_hitTile.type.IsRecyclable() && _hitTile.type != Type.UnderseaDredger && selectedPylon != null)
          {
            _hitBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(_hitTile);
            MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.green, _hitBuilding);

            // Only a mouse click places at once here; in touch mode the move is confirmed through
            // TriggerPowerFunction.
            if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick() && !MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
              DoPowerMovePlacement();
            }
          }
        }
      }
      else
      {
        SetReady(true);
      }
    }

    /// <summary>
    /// Touch only: after the frame's updates, re-applies blue to every valid building except the
    /// hovered one.
    /// </summary>
    private void LateUpdate()
    {
      if (!MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
      {
        return;
      }

      if (IsReady)
      {
        SetBuildingsInRangeHighlighted();
      }
    }

    /// <summary>
    /// The mouse uses the cursor tile; touch uses the pointer position with its initial offset.
    /// </summary>
    private GameplayTile GetHitTile()
    {
      if (!MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
      {
        return MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtMouseCursor();
      }

      var pointerPositionInitialOffset = MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset;
      return MonoSingleton<SelectionHandler>.Instance.GetGameplayTile(pointerPositionInitialOffset);
    }

    /// <summary>
    /// Repeats the PollInput eligibility test on the last hit tile, so a touch confirm only acts on
    /// a valid target; _hitTile must already be set.
    /// </summary>
    public override void TriggerPowerFunction()
    {
      if (!_hitTile.type.IsRecyclable() || _hitTile.type == Type.UnderseaDredger || selectedPylon == null)
      {
        return;
      }
      
      DoPowerMovePlacement();
    }

    /// <summary>
    /// Expects selectedPylon to be a MonorailPylon. The tiles covered by all pylons reachable from
    /// it become the only tiles where the next building may go.
    /// </summary>
    private void DoPowerMovePlacement()
    {
      _hitBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(_hitTile);
      MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.green, _hitBuilding);
      
      _startingPylon = (MonorailPylon) selectedPylon;
      _buildingToMove = _hitBuilding;
      HashSet<Tile> nodesOutsideRange =
        _startingPylon.GetTilesCoveredByPylons(_startingPylon.GetPathablePylons());
      MonoSingleton<MapController>.Instance.RestrictNextBuildingToOnlyTheseTiles(nodesOutsideRange);
      
      Type buildingType = _buildingToMove.type;

      if (buildingType == Type.CoralLab)
      {
        buildingType = Type.CoralLabWater;
      }

      if (buildingType == Type.AlgaeGreenhouse)
      {
        buildingType = Type.AlgaeGreenhouseWater;
      }

      if (buildingType == Type.RadialExcavator)
      {
        buildingType = Type.RadialExcavatorHill;
      }
      
      // The chosen building returns to white and every blue tint is cleared before placement mode
      // starts.
      MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, _buildingToMove);
      ResetBuildingHighlights();
      _hitBuilding = null;
      
      var previewHandler = MonoSingleton<PreviewHandler>.Instance;
      previewHandler.HideEffectPreviews(this);
      // Until this delay runs out, SelectNewBuildingLocation still sees the selecting mode and
      // ignores calls.
      Invoke(nameof(EnableNextInteraction), 0.1f);
    }

    /// <summary>
    /// While a building is hovered, adds a second line with the localized name looked up by the key
    /// "Building.&lt;type&gt;.Name".
    /// </summary>
    private string GetPowerLabel()
    {
      string label = "Relocate";
      if (_hitBuilding != null)
      {
        label += $"\n{MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Building.{_hitBuilding.type}.Name", returnKeyIfNotFound: false)}";
      }

      return label;
    }
    
    private void EnableNextInteraction()
    {
      interactionMode = InteractionMode.PlacingBuilding;
    }

    /// <summary>
    /// Touch only: rebuilds validBuildings with the same test PollInput uses and tints each one
    /// blue. When the map has no buildings, it returns before clearing, so the old list stays.
    /// </summary>
    private void GetBuildingsInRangeHighlighted()
    {
      if (!MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
      {
        return;
      }

      var buildings = MonoSingleton<MapController>.Instance.Buildings;
      
      if (buildings == null || buildings.Count <= 0)
      {
        return;
      }
      
      validBuildings.Clear();
      MapState mapState = MonoSingleton<MapController>.Instance.MapState;

      foreach (var building in buildings)
      {
        var tile = mapState.GetTile(building.X, building.Z);

        if (tile.type == Type.UnderseaDredger)
        {
          continue;
        }

        Building pylon = tile.GetBuildingOfTypeInRange(pylonTypes);
        
        if (tile.type.IsRecyclable() && pylon != null)
        {
          validBuildings.Add(building);
          MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.blue, building);
        }
      }
    }
    
    /// <summary>
    /// The hovered valid building keeps its green tint, and tile highlights that are not cached are
    /// cleared while it is hovered.
    /// </summary>
    private void SetBuildingsInRangeHighlighted()
    {
      isHittingValidBuilding = false;
        
      foreach (var validBuilding in validBuildings)
      {
        if (_hitBuilding != null && _hitBuilding == validBuilding)
        {
          isHittingValidBuilding = true;
          MonoSingleton<HighlightHandler>.Instance.ClearNonCachedTileHighlights();
        }
        else
        {
          MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.blue, validBuilding);
        }
      }
    }
    private void ResetBuildingHighlights()
    {
      foreach (var validBuilding in validBuildings)
      {
        MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, validBuilding);
      }
      
      validBuildings.Clear();
    }
    
    /// <summary>
    /// Relies on _highlight, which PollInput creates only in touch mode.
    /// </summary>
    public override Vector3 GetOutOfBoundsGroundPosition()
    {
      return _highlight.transform.position;
    }

    /// <summary>
    /// Acts only in placing mode. It takes the target tile and rotation from the preview building
    /// and finds a path from the start pylon over its pathable pylons. It plays the recycle visuals
    /// now and starts the vehicle one second later. The undo button stays hidden until
    /// PlaceNewBuilding shows it.
    /// </summary>
    public void SelectNewBuildingLocation(ViewBuilding newPlacementViewBuilding)
    {
      if (interactionMode == InteractionMode.PlacingBuilding)
      {
        MonoSingleton<UIHandler>.Instance.undoButton.Hide();
        _targetPosition = MonoSingleton<MapController>.Instance.GetGameplayTile(
          newPlacementViewBuilding.UnderlyingBuilding.x, 
          newPlacementViewBuilding.UnderlyingBuilding.z);
        _targetRotation = newPlacementViewBuilding.UnderlyingBuilding.rotation;
        
        GameplayTile startingPylonTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_startingPylon.x, _startingPylon.z);
       
        _path = MonorailVehicle.GetPath(startingPylonTile, _targetPosition, _startingPylon.GetPathablePylons());
        // Indexing assumes GetPath returned at least one pylon.
        _endingPylon = _path[0];
        
        RecycleBuilding();

        Invoke(nameof(CreateVehicle), 1f);
      }
    }

    /// <summary>
    /// Spawns the vehicle at the start pylon's cable point, with PlaceNewBuilding as its arrival
    /// callback; the last argument is 10 while recording a tutorial video and 0 otherwise.
    /// </summary>
    private void CreateVehicle()
    {
      GameplayTile startingPylonTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_startingPylon.x, _startingPylon.z);
      
      var viewBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(startingPylonTile);
      var monorailVehicle = Instantiate(monorailVehiclePrefab, viewBuilding.powerCablePoint.position, Quaternion.identity);
      if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
      {
        monorailVehicle.MoveAlongPath(_path, null, PlaceNewBuilding, 10);
      } 
      else
      {
        monorailVehicle.MoveAlongPath(_path, null, PlaceNewBuilding, 0);
      }   
    }
    
    /// <summary>
    /// Visual only: sends resources from the building to the start pylon, plays the poof and the
    /// sound, then hides the view; the model building stays until PlaceNewBuilding.
    /// </summary>
    public  void RecycleBuilding()
    {
      var startingPylonTile = MonoSingleton<MapController>.Instance.GetGameplayTile(_startingPylon.x, _startingPylon.z);
      ViewBuilding endingPylonView = MonoSingleton<MapController>.Instance.GetViewBuildingAt(startingPylonTile);
      MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(
        _buildingToMove.GetCentre(), 
        endingPylonView.powerCablePoint.position,
        0f, false);

      // The poof is sized by the larger footprint side, so a 2 by 3 building gives 3.
      int buildingSize = Mathf.Max(_buildingToMove.UnderlyingBuilding.Footprint.x, _buildingToMove.UnderlyingBuilding.Footprint.y);
      MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(_buildingToMove.GetCentre(), buildingSize);
      
      ScriptableObjectSingleton<Data.AudioHolder>.Instance.generalRecycle.Play();

      _buildingToMove.Hide();
    }

    /// <summary>
    /// Takes the visual start point from the _endingPylon field rather than the endingPylon
    /// argument. It records the old building's recycle as a player command, places the new building
    /// at its own Cost, then PayCost charges the power's cost.
    /// </summary>
    public void PlaceNewBuilding(MonorailVehicle monorailVehicle, MonorailPylon endingPylon, object infoObject)
    {
      //visual effects
      var viewBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(_endingPylon.x, _endingPylon.z));
      MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(viewBuilding.powerCablePoint.position,
        _targetPosition.transform.position, 0f, false);
      
      // These three types are swapped for their water or hill variant before creation, so a
      // CoralLab is rebuilt as CoralLabWater; all other types pass through unchanged.
      Type buildingType = _buildingToMove.UnderlyingBuilding.Type;

      if (buildingType == Type.CoralLab)
      {
        buildingType = Type.CoralLabWater;
      }

      if (buildingType == Type.AlgaeGreenhouse)
      {
        buildingType = Type.AlgaeGreenhouseWater;
      }

      if (buildingType == Type.RadialExcavator)
      {
        buildingType = Type.RadialExcavatorHill;
      }
      
      //create new building
      Building newBuilding = BuildingFactory.CreateBuilding(buildingType, _targetPosition.X, _targetPosition.Z);
      // Keeps the rotation of the preview chosen in SelectNewBuildingLocation.
      newBuilding.rotation = _targetRotation;

      //recycle current building
      Command c = new Command(
        RecyclingHelper.RecycleBuildingAtTile(
          MonoSingleton<MapController>.Instance.MapState.GetTile(_buildingToMove.UnderlyingBuilding.x, _buildingToMove.UnderlyingBuilding.z)))
        { isPlayerCommand = true };
      // The old building is recycled before the new one is placed.
      MonoSingleton<GameController>.Instance.ExecuteCommand(c);
      
      //execute new building command
      MonoSingleton<GameController>.Instance.PlaceBuilding(newBuilding, false, true, false, newBuilding.Cost);
      
      //subtract currency
      PayCost();
      
      MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
      
      MonoSingleton<UIHandler>.Instance.undoButton.Show();

      // Deselecting and showing undo happen before the vehicle is removed.
      monorailVehicle.RemoveVehicle();
    }
    
    /// <summary>
    /// Halves the value and rounds it to the nearest multiple of 5: 37 gives 18.5, then 3.7, then
    /// 4, so 20. RoundToInt rounds halves to even, so 25 gives 12.5, then 2.5, then 2, so 10.
    /// </summary>
    private int GetNewBuildingCost(int val)
    {
      var halvedVal = val * .5f;
      return 5 * Mathf.RoundToInt(halvedVal / 5f);
    }
    
    public override void SelectPower()
    {
      base.SelectPower();
      // Runs after the base call, which hides the first-appearance highlight.
      GetBuildingsInRangeHighlighted();
    }

    public override void DeselectPower()
    {
      // Resetting the mode makes the next selection start from picking a building again.
      interactionMode = InteractionMode.SelectingBuilding;
      ResetBuildingHighlights();
      
      if (_highlight != null)
      {
        Destroy(_highlight.gameObject);
      }
    }
  }
}
