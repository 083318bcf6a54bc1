/*
 * A power that lets the player pick a sunlit tile that can burn and has a solar amplifier aim at
 * it. GetHighlightTiles computes the eligible tiles and keeps them for later checks. PollInput
 * runs while the power is active; it moves a highlight to the tile under the mouse or touch
 * pointer and starts the fire on a click. TriggerPowerFunction fires the same way at the last hit
 * tile, and DeselectPower removes the highlight.
 */
using Controller.Map;
using Utils;
using Framework;
using Model;
using Model.Buildings.Tier2;
using View.Buildings.Tier2;
using View.Tiles.Gameplay;
using UnityEngine;
using View.Audio;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers;
using View.UiHelpers.Powers;

namespace Lib.Powers
{
    public class StartFire : Power
    {
        [SerializeField]
        private StartFireTileHighlight highlightPrefab;
        
        private System.Collections.Generic.HashSet<GameplayTile> _interactableTiles;
        private StartFireTileHighlight _highlight;
        public override string PowerLabel => "#Fire Power#";
        public override string PowerActionName => "Fire";

        /// <summary>
        /// A tile qualifies only if its underlying tile has the Sunlight resource and its type can
        /// start fire. The set is stored because PollInput and TriggerPowerFunction check against
        /// it.
        /// </summary>
        public override System.Collections.Generic.HashSet<GameplayTile> GetHighlightTiles(  )
        {
            System.Collections.Generic.HashSet<GameplayTile> tilesToHighlight = new System.Collections.Generic.HashSet<GameplayTile>();
            foreach (var gameplayTile in MonoSingleton<MapController>.Instance.GetAllGameplayTiles())
            {
                if(gameplayTile.UnderlyingTile.HasResource(Resource.Sunlight))
                    if(gameplayTile.type.CanStartFire())
                        tilesToHighlight.Add(gameplayTile);
            }

            _interactableTiles = tilesToHighlight;
            return tilesToHighlight;
        }

        public override void PollInput()
        {
            // When the power is not ready, a poll only marks it ready and returns, so placement
            // input is read from the next poll on.
            if (!IsReady)
            {
                SetReady(true);
                return;
            }

            // Created when first needed and destroyed by DeselectPower. Unity's null check treats
            // a destroyed highlight as missing, so the next poll makes a new one.
            if (!_highlight)
            {
                _highlight = Instantiate(highlightPrefab);
            }
            
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                // In touch mode, an out-of-bounds pointer parks the highlight at the off-map hit
                // point, which GetOutOfBoundsGroundPosition then reports, and no fire can start.
                Vector2 currentPointerPosition = MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset;
                _hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTile(currentPointerPosition);
                
                if (MonoSingleton<SelectionHandler>.Instance.UpdatePositionOutOfBounds())
                {
                    Vector3 outOfBoundsHitPosition = GetOutOfBoundsHit(currentPointerPosition);
                    _highlight.transform.position = outOfBoundsHitPosition;
                    return;
                }
            }
            else
            {
                _hitTile = MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtMouseCursor();
            }

            if (!_hitTile)
            {
                return;
            }

            _highlight.transform.position = _hitTile.GetSurfacePosition().PlusY(0.1f);
            
            // Until GetHighlightTiles has run there is nothing to check against, so clicks are
            // ignored.
            if (_interactableTiles == null || _hitTile == null)
            {
                return;
            }
            
            bool canStartFire = _interactableTiles.Contains(_hitTile) && _hitTile.type.CanStartFire();
            // A click over an eligible tile tells the solar amplifier in range of that tile to aim
            // at it. The power is then deselected and paid for, the burn counter is reset to 0,
            // and the fire music starts.
            if (MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick() && canStartFire)
            {
                SolarAmplifier solarAmplifier = (SolarAmplifier)_hitTile.UnderlyingTile.GetBuildingOfTypeInRange(
                    Type.SolarAmplifier);
                ViewSolarAmplifier viewSolarAmplifier = MapController.Instance.GetViewBuilding(solarAmplifier)
                    .GetComponent<ViewSolarAmplifier>();
                viewSolarAmplifier.TargetPosition(_hitTile.transform.position, _hitTile);
                MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
                PayCost();
                global::View.Tiles.Burnable.BurnCount = 0;
                
                MonoSingleton<MusicController>.Instance.PlayFireTrack();
            }
        }

        public override Vector3 GetOutOfBoundsGroundPosition()
        {
            Vector3 groundPosition = _highlight.transform.position;
            return groundPosition;
        }

        /// <summary>
        /// Fires at the tile from the most recent PollInput, with the same eligibility check and
        /// steps as a click, except that the burn counter is not reset.
        /// </summary>
        public override void TriggerPowerFunction()
        {
            if (!(_interactableTiles.Contains(_hitTile) && _hitTile.type.CanStartFire()))
            {
                return;
            }
            
            SolarAmplifier solarAmplifier = ((SolarAmplifier)_hitTile.UnderlyingTile.GetBuildingOfTypeInRange(Type.SolarAmplifier));
            ViewSolarAmplifier viewSolarAmplifier = MapController.Instance.GetViewBuilding(solarAmplifier).GetComponent<ViewSolarAmplifier>();
            viewSolarAmplifier.TargetPosition(_hitTile.transform.position, _hitTile);
            MonoSingleton<SelectionHandler>.Instance.DeselectCurrentPower();
            PayCost();
            
            MonoSingleton<MusicController>.Instance.PlayFireTrack();
        }

        /// <summary>
        /// Only the highlight is destroyed; the stored tile set stays until GetHighlightTiles runs
        /// again.
        /// </summary>
        public override void DeselectPower()
        {
            if (_highlight)
            {
                Destroy(_highlight.gameObject);
            }
        }
    }
}
