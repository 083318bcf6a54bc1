/*
 * Moves a building to another spot on the monorail network in two player steps. While Mode is
 * SelectingBuilding, tiles around the source pylon are targets, and the movable buildings on them
 * are collected and tinted. Activating on one records it, limits the next placement to tiles
 * covered by pathable pylons and opens a building preview. When that preview is placed,
 * SelectNewBuildingLocation hides the old building; one second later a vehicle travels the pylon
 * path and calls PlaceNewBuilding, which builds a copy at the stored position and rotation and
 * recycles the original. The mode, the moved building and the in-range set are state shared by all
 * these steps.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using DG.Tweening;
using Data;
using Framework;
using Lib.Powers;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Tier2;
using Model.Commands;
using Model.Helpers;
using SoundManager;
using UnityEngine;
using Utils;
using View;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace Model.Abilities
{
    public class Monorail : Ability
    {
        /// <summary>
        /// SelectingBuilding is the start state set in Select. ActivateAbility switches to
        /// MovingBuilding, after which targeting, affected highlights and RunAbility stop acting.
        /// </summary>
        public enum Mode
        {
            SelectingBuilding,
            MovingBuilding
        }

        /// <summary>
        /// Bundles what PlaceNewBuilding needs. It passes through the vehicle callback as an object
        /// and is unboxed there, and its values are captured before the old building is hidden.
        /// </summary>
        private struct InfoObject
        {
            public ViewBuilding BeingMoved;
            public GameplayTile TargetPosition;
            public int TargetRotation;
        }

        public ViewBuilding ToMove => _toMove;
        public Mode InteractionMode => _mode;
        
        // Because we are restricting movement to a specific position, some tiles in the vertical ring may not actually be valid
        // for display purposes, but will show as valid for ability targeting.
        private HashSet<ViewBuilding> _buildingsInRangeOnSource;

        private Mode _mode;
        private ViewBuilding _toMove;

        public Monorail(AbilityData data, ViewBuilding sourceBuilding) : base(data, sourceBuilding) { }

        /// <summary>
        /// The in-range set and the mode are reset before base.Select so GetPossibleTargetTiles,
        /// which fills the set, starts from empty in SelectingBuilding on each selection.
        /// </summary>
        public override void Select()
        {
            _buildingsInRangeOnSource = new HashSet<ViewBuilding>();
            _mode = Mode.SelectingBuilding;
            base.Select();
            UpdateBuildingRendererColours();
        }
        
        
        public override void Deselect()
        {
            base.Deselect();
            
            // Only in the second step is the picked building's tint reset to white.
            if (_mode == Mode.MovingBuilding)
            {
                if (_toMove)
                {
                    MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, _toMove);
                }
            }
        }

        protected override HashSet<GameplayTile> GetPossibleTargetTiles()
        {
            HashSet<GameplayTile> output = new HashSet<GameplayTile>();
            
            if (_mode == Mode.MovingBuilding) { return output; } // Don't want to show this if we're not selecting a building
            // The radius is half the source range plus one, so a Range of 6 gives a circle of 4
            // around the source pylon's tile. The in-range set is only added to here and emptied
            // in Select, so it gathers every movable building seen during one selection.
            foreach (GameplayTile tile in GetTilesInCircle(SourceBuilding.UnderlyingBuilding.Range / 2 + 1, MonoSingleton<MapController>.Instance.GetGameplayTile(SourceBuilding.X, SourceBuilding.Z)))
            {
                output.Add(tile);
                if (tile.Building && tile.Building.type.CanBeMovedByMonorail())
                {
                    _buildingsInRangeOnSource.Add(tile.Building);
                }
            }

            return output;
        }

        protected override HashSet<GameplayTile> GetAffectedTargetTiles()
        {
            // Nothing is marked as affected while picking a destination or in touch mode;
            // otherwise only the hovered tile is.
            if (_mode != Mode.SelectingBuilding || MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return new HashSet<GameplayTile>();
            }
            HashSet<GameplayTile> output = new HashSet<GameplayTile>();

            output.Add(TargetTile);

            return output;
        }
        
        public override bool IsCurrentTargetValid()
        {
            // A target counts only in the first step, and only if its tile holds a building
            // collected by GetPossibleTargetTiles. Buildings outside the circle or not movable are
            // rejected.
            return _mode == Mode.SelectingBuilding && base.IsCurrentTargetValid() && TargetTile.Building && _buildingsInRangeOnSource.Contains(TargetTile.Building);
        }
        
        // This does not actually run the ability as it is a two step deal (three step if you include the PlaceBuilding in that)
        public override void RunAbility()
        {
            // Once a building has been picked, running again does nothing; the second step goes
            // through SelectNewBuildingLocation instead.
            if (_mode != Mode.SelectingBuilding)
            {
                return;
            }
            
            base.RunAbility();
            UpdateBuildingRendererColours();
        }

        public override void UpdateTargetTile(GameplayTile target)
        {
            if (_mode == Mode.MovingBuilding)
            {
                return; // We don't want the ability onward range affecting this, it'll break crazy 
            }
            base.UpdateTargetTile(target);
        }

        private void UpdateBuildingRendererColours()
        {
            // Tints the hovered collected building with the affected colour and every other
            // collected building with the ability colour.
            foreach (ViewBuilding building in _buildingsInRangeOnSource)
            {
                if (TargetTile && TargetTile.Building && building == TargetTile.Building)
                {
                    MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(MonoSingleton<ColorHandler>.Instance.buildingAffectedColor, TargetTile.Building);
                }
                else
                {
                    MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(MonoSingleton<ColorHandler>.Instance.buildingAbilityColor, building);
                }
            }
        }

        public override void ActivateAbility()
        {
            if (_mode == Mode.SelectingBuilding) // This means they clicked on the building, not the destination
            {
                // Order matters. SelectBuildingToMove reads TargetTile before the highlights are
                // cleared and the mode flips, and the tooltip is fetched after the flip so it
                // shows the move text.
                SelectBuildingToMove();
                MonoSingleton<HighlightHandler>.Instance.ClearAbilityTargetHighlights();
                MonoSingleton<HighlightHandler>.Instance.ClearBuildingAbilityHighlights();
                _mode = Mode.MovingBuilding;
                MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(GetTooltipString(), "");
            }
        }

        protected override string GetTooltipString()
        {
            if (_mode == Mode.MovingBuilding)
            {
                return MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Power.{Data.abilityType}.TooltipMove");
            }

            return MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Power.{Data.abilityType}.TooltipSelecting");
        }

        protected override string GetPositionString(bool valid)
        {
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return "";
            }
            return base.GetPositionString(valid);
        }


        private void SelectBuildingToMove()
        {
            // The cast needs the source building to be a MonorailPylon. Movable tiles are those
            // covered by the pylons it can path to.
            MonorailPylon sourcePylon = (MonorailPylon)SourceBuilding.UnderlyingBuilding;

            HashSet<Tile> movableTiles = sourcePylon.GetTilesCoveredByPylons(sourcePylon.GetPathablePylons());
            
            MonoSingleton<MapController>.Instance.RestrictNextBuildingToOnlyTheseTiles(movableTiles);
            
            _toMove = TargetTile.Building;
            Type toBuild = _toMove.type;
            
            // Some types are placed as a variant. The same four substitutions appear in
            // PlaceNewBuilding; keeping them identical keeps the previewed type and the built type
            // the same.
            if (toBuild == Type.CoralLab) { toBuild = Type.CoralLabWater; }
            if (toBuild == Type.AlgaeGreenhouse) { toBuild = Type.AlgaeGreenhouseWater; }
            if (toBuild == Type.RadialExcavator) { toBuild = Type.RadialExcavatorHill; }
            if (toBuild == Type.UberCloudSeeder) { toBuild = Type.UberCloudSeederLava; }
            
            // Starts placing a preview of the mapped type without a second flag set. The loop then
            // resets every other collected building to white and tints the chosen one with the
            // affected colour.
            MonoSingleton<SelectionHandler>.Instance.CreateNewBuilding(toBuild, false);
            foreach (ViewBuilding building in _buildingsInRangeOnSource)
            {
                if (building == _toMove)
                {
                    MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(MonoSingleton<ColorHandler>.Instance.buildingAffectedColor, TargetTile.Building);
                }
                else
                {
                    MonoSingleton<PreviewHandler>.Instance.ChangeBuildingRendererColors(Color.white, building);
                }
            }
        }

        /// <summary>
        /// Second step, taking the placed preview as the destination; it does nothing unless a
        /// building was picked first. Position and rotation come from the preview, and the path
        /// runs from the source pylon's tile to that position over the pathable pylons. All of it
        /// is stored before RecycleBuilding hides the old building.
        /// </summary>
        public void SelectNewBuildingLocation(ViewBuilding newBuilding)
        {
            if (_mode == Mode.MovingBuilding)
            {
                MonoSingleton<UIHandler>.Instance.undoButton.Hide(false);
                GameplayTile target = MonoSingleton<MapController>.Instance.GetGameplayTile(newBuilding.X, newBuilding.Z);
                int targetRotation = newBuilding.UnderlyingBuilding.rotation;
                GameplayTile destinationPylonTile = MonoSingleton<MapController>.Instance.GetGameplayTile(SourceBuilding.X, SourceBuilding.Z);

                List<MonorailPylon> path = MonorailVehicle.GetPath(destinationPylonTile, target, ((MonorailPylon)SourceBuilding.UnderlyingBuilding).GetPathablePylons());
                
                InfoObject parameters = new InfoObject
                {
                    BeingMoved = _toMove,
                    TargetPosition = target,
                    TargetRotation = targetRotation
                };
                
                RecycleBuilding();
                // The vehicle starts one second later, after the recycle effects, and calls
                // PlaceNewBuilding on arrival with the stored InfoObject.
                CoroutineUtils.AfterSecondsRoutine(1,
                    () => SourceBuilding.GetComponent<ViewMonorailPylon>().CreateAndMoveVehicleAlongPath(path, PlaceNewBuilding, parameters));
                base.ActivateAbility();
            }
        }

        private void RecycleBuilding()
        {
            // Only effects and hiding happen here; the original is recycled through a command
            // later, in PlaceNewBuilding. The poof size is the larger footprint side, so a 2 by 3
            // footprint gives 3.
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(_toMove.GetCentre(), SourceBuilding.powerCablePoint.position);
            int footprint = Mathf.Max(_toMove.UnderlyingBuilding.Footprint.x, _toMove.UnderlyingBuilding.Footprint.y);
            MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(_toMove.GetCentre(), footprint);
            ScriptableObjectSingleton<AudioHolder>.Instance.generalRecycle.Play();
            _toMove.Hide();
        }

        private void PlaceNewBuilding(MonorailVehicle monorailVehicle, MonorailPylon endingPylon, object infoObject)
        {
            InfoObject info = (InfoObject)infoObject;
            
            // The resource effect starts from the pylon where the vehicle stopped, not from the
            // source pylon.
            ViewBuilding sourcePylon = MonoSingleton<MapController>.Instance.GetViewBuildingAt(MonoSingleton<MapController>.Instance.GetGameplayTile(endingPylon.x, endingPylon.z));
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(sourcePylon.powerCablePoint.position, info.TargetPosition.GetSurfacePosition());
            
            Type toBuild = info.BeingMoved.UnderlyingBuilding.Type;
            if (toBuild == Type.CoralLab) { toBuild = Type.CoralLabWater; }
            if (toBuild == Type.AlgaeGreenhouse) { toBuild = Type.AlgaeGreenhouseWater; }
            if (toBuild == Type.RadialExcavator) { toBuild = Type.RadialExcavatorHill; }
            if (toBuild == Type.UberCloudSeeder) { toBuild = Type.UberCloudSeederLava; }
            
            Building building = BuildingFactory.CreateBuilding(toBuild, info.TargetPosition.X, info.TargetPosition.Z);
            // Rotation is set on the building and, for IRotatable types, also through SetRotation.
            building.rotation = info.TargetRotation;

            if (building is IRotatable asRotatable)
            {
                asRotatable.SetRotation(info.TargetRotation);
            }

            // The original's tile is found from its model coordinates for the recycle command
            // below.
            Tile toRemoveFrom = MonoSingleton<MapController>.Instance.MapState.GetTile(info.BeingMoved.UnderlyingBuilding.x,info.BeingMoved.UnderlyingBuilding.z);
            
            // The cost command applies Data.Cost and the recycle command applies its negation, so
            // their two currency deltas cancel. Only the recycle command is marked as a player
            // command.
            Command costCommand = new Command(new List<Delta>())
            {
                currencyDelta = Data.Cost
            };
            MonoSingleton<GameController>.Instance.ExecuteCommand(costCommand);
            Command recycleCommand = new Command(RecyclingHelper.RecycleBuildingAtTile(toRemoveFrom))
            {
                isPlayerCommand = true,
                currencyDelta = -Data.Cost //monorail cost is free
            };
            MonoSingleton<GameController>.Instance.ExecuteCommand(recycleCommand);
            // The new building is placed after the original is recycled, passing the building's
            // own cost. The undo button hidden in SelectNewBuildingLocation is shown again and the
            // vehicle is removed.
            MonoSingleton<GameController>.Instance.PlaceBuilding(building, false, true, false, building.Cost);
            MonoSingleton<UIHandler>.Instance.undoButton.Show();
            monorailVehicle.RemoveVehicle();
        }
    }
}
