/*
 * Drives the early recycling interaction mode. Each frame it tints the recyclable building under
 * the cursor green, sets the one it leaves back to white, and when the place button is pressed
 * starts RecycleBuilding for it. GameState.earlyRecyclingModeCount is the shared counter.
 * RecycleBuilding raises it, Update shows it as "count/limit", and CheckIfShouldExitMode resets it
 * to zero and switches to DefaultInteractionMode once it reaches _countToRecycle.
 */
using System.Collections;
using Controller;
using Framework;
using Lib.InteractionModes;
using Model;
using Model.Buildings;
using Model.Commands;
using TMPro;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using static Model.Helpers.RecyclingHelper;

namespace View.UiHelpers.Panels
{
    public class EarlyRecyclingPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI countText;

        private StringLookup countTextStringLookup;
        /// <summary>
        /// Number of recycles allowed before the mode ends. With 5, the label reads e.g. "2/5"
        /// after two recycles.
        /// </summary>
        private int _countToRecycle = 5;

        /// <summary>
        /// Building currently tinted green, kept so its colour can be set back to white when the
        /// cursor leaves it.
        /// </summary>
        private ViewBuilding _hoveredBuilding;

        private void Awake()
        {
            countTextStringLookup = countText.GetOrCreateStringLookup();
        }

        public void Update()
        {
            var gameplayTileAtCursor = SelectionHandler.Instance.GetGameplayTileAtCursor();

            // Runs before hover handling, so a count already at the limit ends the mode before
            // another building can be picked.
            CheckIfShouldExitMode();

            if (gameplayTileAtCursor && gameplayTileAtCursor.Building != null)
            {
                // The cursor moved straight from one building to another, so the old one is reset
                // before the new one is considered.
                if (_hoveredBuilding != null && _hoveredBuilding != gameplayTileAtCursor.Building)
                {
                    PreviewHandler.Instance.ChangeBuildingRendererColors(Color.white, _hoveredBuilding);
                }

                if (gameplayTileAtCursor.Building.type.IsRecyclable())
                {
                    _hoveredBuilding = gameplayTileAtCursor.Building;
                    PreviewHandler.Instance.ChangeBuildingRendererColors(Color.green, _hoveredBuilding);
                    if (SelectionHandler.Instance.SelectionModeBehaviour.WasPlaceBuildingButtonPressed())
                    {
                        StartCoroutine(RecycleBuilding(_hoveredBuilding));

                        // Cleared so that the else branch on later frames does not recolour the
                        // building just handed to the coroutine.
                        _hoveredBuilding = null;
                    }
                }
            }
            else
            {
                if (_hoveredBuilding)
                {
                    PreviewHandler.Instance.ChangeBuildingRendererColors(Color.white, _hoveredBuilding);

                    _hoveredBuilding = null;
                }
            }

            // Rebuilt every frame. A count of 2 with a limit of 5 gives "2/5".
            var countTextString = GameController.Instance.GameState.earlyRecyclingModeCount + "/" + _countToRecycle;
            countTextStringLookup.UpdateKeyWithFormattedString("Ui.MenuContent.EarlyRecyclingCount", countTextString);
        }

        /// <summary>
        /// Recycles one building. Every building within radius 1 of its root tile adds deltas to a
        /// single Command, whose currency delta is twice the Cost of a freshly created building of
        /// the same type. The command is executed and shown in the interface at once. The resource
        /// tornado starts half a second later, and the exit check runs last.
        /// </summary>
        private IEnumerator RecycleBuilding(ViewBuilding viewBuilding)
        {
            if (GameController.Instance.GameState.earlyRecyclingModeCount >= _countToRecycle)
            {
                CheckIfShouldExitMode();
                yield return null;
            }
            
            // Counted before the command runs, so the exit check after the wait includes this
            // recycle.
            GameController.Instance.GameState.earlyRecyclingModeCount++;
    
            // The centre and root tile are read before the command runs, while the building is
            // still in place.
            var pos = viewBuilding.GetCentre();
            var startTile = viewBuilding.GetRootTile.UnderlyingTile;

            var deltas = GetRecyclingDeltasInCircle(1, startTile, out var impactedBuildings);
            var command = new Command(deltas);
            command.currencyDelta = BuildingFactory.CreateBuilding(viewBuilding.type).Cost * 2;

            GameController.Instance.ExecuteCommand(command);
            InterfaceController.Instance.UpdateInterfaceWithCommand(command, true);
            ParticleEffectsHandler.Instance.PlayBuildingRecyclePoof(pos, viewBuilding.UnderlyingBuilding.Footprint.x);
            
            // The tile's x and z become the 2D map coordinates.
            MapSyncController.Instance.ManuallySyncTile(new Vector2Int(startTile.x, startTile.z),
                false);
            
            yield return new WaitForSeconds(0.5f);
            
            ResourceTornadoHandler.Instance.SendResourceBackToCurrencyPointLots(pos, pos.PlusY(5));
            
            CheckIfShouldExitMode();
        }

        private void CheckIfShouldExitMode()
        {
            if (GameController.Instance.GameState.earlyRecyclingModeCount >= _countToRecycle)
            {
                GameController.Instance.GameState.earlyRecyclingModeCount = 0;
                
                GameController.Instance.ChangeInteractionMode<DefaultInteractionMode>(true);
            }
        }
    }
}
