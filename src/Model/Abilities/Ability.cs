/*
 * Defines the shared lifecycle of a targeted building power. Selecting builds the set of legal
 * target tiles and highlights it. Each hovered tile then updates the target, projected cost,
 * highlights and tooltip, and a later press activates the power. Activation charges the cost as a
 * currency command, plays the resource effect and records the use. Subclasses supply the tiles
 * that can be targeted and the tiles a target would affect, and may override the other hooks.
 * Select must run before any target is checked, since validity depends on the set it builds, and
 * activation is held back briefly after selection.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model.Buildings;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace Model.Abilities
{
    public abstract class Ability
    {
        public AbilityData Data;
        public ViewBuilding SourceBuilding;
        public GameplayTile TargetTile;
        /// <summary>
        /// Filled by Select and null until then; while null, every target counts as invalid.
        /// </summary>
        protected HashSet<GameplayTile> PossibleTargets;
        /// <summary>
        /// False during the 0.1 second window after Select; RunAbility will not activate while it
        /// is false.
        /// </summary>
        protected bool Initialized;

        protected Ability(AbilityData data, ViewBuilding sourceBuilding)
        {
            Data = data;
            SourceBuilding = sourceBuilding;
        }

        protected abstract HashSet<GameplayTile> GetPossibleTargetTiles();
        protected abstract HashSet<GameplayTile> GetAffectedTargetTiles();

        public virtual void Select()
        {
            PossibleTargets = GetPossibleTargetTiles();

            MonoSingleton<HighlightHandler>.Instance.HighlightTiles(
                MonoSingleton<ColorHandler>.Instance.buildingAbilityColor, PossibleTargets);

            // Reset before scheduling the delayed callback, so selecting again restarts the
            // window.
            Initialized = false;
            // Add small delay to prevent accidental activation instantly after selecting the ability
            CoroutineUtils.AfterSecondsRoutine(.1f, () => { Initialized = true; });
        }

        public virtual void Deselect()
        {
            
        }
        
        /// <summary>
        /// In touch mode this method never activates. Otherwise it needs a valid target, the delay
        /// window to have passed, the place-building button reported as pressed, and the pointer
        /// not over a UI element.
        /// </summary>
        public virtual void RunAbility()
        {
            if (!IsCurrentTargetValid())
            {
                return;
            }

            if (!MonoSingleton<SelectionHandler>.Instance.IsInTouchMode
                && Initialized
                && MonoSingleton<SelectionHandler>.Instance.SelectionModeBehaviour.WasPlaceBuildingButtonPressed()
                && !SelectionHandler.IsPointerOverUIObject())
            {
                ActivateAbility();
            }
        }

        public virtual bool IsCurrentTargetValid()
        {
            // Touch input skips the pointer-over-UI test; for other input, a target under a UI
            // element is invalid.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return TargetTile && PossibleTargets != null && PossibleTargets.Contains(TargetTile);
            }
            
            // TargetTile is tested through its implicit bool conversion, so a missing tile fails
            // before the set lookup.
            return TargetTile 
                   && PossibleTargets != null && PossibleTargets.Contains(TargetTile)
                   && !SelectionHandler.IsPointerOverUIObject();
        }

        public virtual bool CanActivate()
        {
            // A balance equal to the cost is enough: a cost of 20 with 20 currency can activate.
            return MonoSingleton<GameController>.Instance.GameState.currency >= Data.Cost;
        }

        public virtual void UpdateTargetTile(GameplayTile target)
        {
            // Set first, because the cost projection, validity check, affected tiles and tooltip
            // below all read it.
            TargetTile = target;

            MonoSingleton<UIHandler>.Instance.ShowProjectedProgress(this.GetCostCommand());

            // Clears the previous hover's highlights so that only the current target's area stays
            // coloured.
            MonoSingleton<HighlightHandler>.Instance.ClearAbilityTargetHighlights();

            // The colour follows validity, while the tiles come from the subclass's affected-tile
            // rule.
            MonoSingleton<HighlightHandler>.Instance.HighlightTiles(IsCurrentTargetValid()
                    ? MonoSingleton<ColorHandler>.Instance.abilityTargetValidColor
                    : MonoSingleton<ColorHandler>.Instance.abilityTargetInvalidColor,
                GetAffectedTargetTiles());

            this.ShowTooltipAboveCursor(GetTextToShow());
        }

        protected virtual void ShowTooltipAboveCursor(string s)
        {
            MonoSingleton<UIHandler>.Instance.ShowTextAboveCursor(s, "", AnimalType.Undiscovered);
        }

        public string GetTextToShow()
        {
            var isInCorrectPosition = IsCurrentTargetValid();
            // The localized tooltip is used as a format string; its placeholder receives the
            // coloured valid or invalid position text.
            return string.Format(this.GetTooltipString(), GetPositionString(isInCorrectPosition));
        }

        protected virtual string GetTooltipString()
        {
            return MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Power.{Data.abilityType}.Tooltip");
        }

        protected virtual string GetPositionString(bool valid)
        {
            // Green and red are turned to hex and wrapped around the localized position word as a
            // rich-text colour tag.
            var hexPositionColour = valid ? Color.green.ToHex() : Color.red.ToHex();
            var hexPositionString = valid ? "ValidPosition" : "InvalidPosition";
            return "<color=#" + hexPositionColour + ">" + MonoSingleton<StringsController>.Instance.GetStringOrDefault("Power." + hexPositionString) + "</color>";
        }

        public virtual string GetDescription()
        {
            var description = MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Power.{Data.abilityType}.Description");
            return
                description;
        }

        public virtual void ActivateAbility()
        {
            // Deselection is deferred by 0.01 seconds, so the cost, effect and unlock bookkeeping
            // below all run while the ability is still selected.
            CoroutineUtils.AfterSecondsRoutine(.01f,
                () => { MonoSingleton<SelectionHandler>.Instance.DeselectCurrentAbility(false); });

            MonoSingleton<GameController>.Instance.ExecuteCommand(this.GetCostCommand());

            this.CreateLeafTornado();

            MonoSingleton<GameController>.Instance.GameState.buildingUnlocksAuxState.UseAbility(Data.abilityType);
        }

        protected Command GetCostCommand()
        {
            // Carries no tile changes, only a negative currency change: a cost of 30 gives
            // currencyDelta -30. It feeds both the hover progress preview and the payment on
            // activation.
            return new Command(new List<Delta>()) { currencyDelta = -Data.Cost };
        }

        protected void CreateLeafTornado()
        {
            // Starts at the source building's centre, or at the target's surface when there is no
            // source building, and ends 5 units above the target surface; TargetTile must be set.
            MonoSingleton<ResourceTornadoHandler>.Instance.SendResourceFromCurrencyPointLots(
                SourceBuilding != null ? SourceBuilding.GetCentre() : TargetTile.GetSurfacePosition(),
                TargetTile.GetSurfacePosition().PlusY(5));
        }

        protected static List<GameplayTile> GetTilesInCircle(int radius, GameplayTile center)
        {
            // A set, so positions that map to the same tile add it once. A null centre gives an
            // empty list, and positions with no gameplay tile are skipped.
            var result = new HashSet<GameplayTile>();
            if (center == null)
            {
                return result.ToList();
            }

            foreach (var pos in CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.X, center.Z)))
            {
                var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(pos.x, pos.y);
                if (tile != null)
                {
                    result.Add(tile);
                }
            }

            return result.ToList();
        }

        /// <summary>
        /// Same circle walk as GetTilesInCircle, but centred on a landscape tile's x and z and
        /// collecting each hit's underlying tile.
        /// </summary>
        protected static List<Tile> GetUnderlyingTilesInCircle(int radius, Tile center)
        {
            var result = new HashSet<Tile>();
            if (center == null)
            {
                return result.ToList();
            }

            foreach (var pos in CartesianUtils.GetFilledCircle(radius, new Vector2Int(center.x, center.z)))
            {
                var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(pos.x, pos.y);
                if (tile != null)
                {
                    result.Add(tile.UnderlyingTile);
                }
            }

            return result.ToList();
        }
    }
}
