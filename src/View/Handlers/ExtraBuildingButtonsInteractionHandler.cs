/*
 * Raycasts the pointer against the UI every frame and opens or closes the extra-building panels
 * owned by tier-3 building buttons. Hovering a hover button or a panel shows that panel. Hovering
 * a regular building button, or no UI at all, hides every panel. Hovering any other UI element
 * leaves them unchanged. LateStart collects the hover buttons that HideAll walks, so Update
 * expects LateStart to have run first.
 */
using Framework;
using UnityEngine.EventSystems;
using Utils;
using System.Collections.Generic;
using UnityEngine;
using View.UiHelpers;

namespace View.Handlers
{
    public class ExtraBuildingButtonsInteractionHandler : MonoSingleton<ExtraBuildingButtonsInteractionHandler>
    {
        /// <summary>
        /// Filled in LateStart; these are the only panels HideAll closes.
        /// </summary>
        private List<ExtraBuildingsHoverButton> _extraBuildingsHoverButtons;

        private void Update()
        {
            var currentlyHoveredUiObject = GetCurrentlyHoveredUiObject();

            // Only the topmost UI hit is inspected; elements underneath it are ignored.
            if (currentlyHoveredUiObject)
            {
                if (currentlyHoveredUiObject.TryGetComponent(out ExtraBuildingsHoverButton hoverBuildingExtraPanelButton))
                {
                    if (hoverBuildingExtraPanelButton.extraBuildingsPanel.IsHidden())
                    {
                        hoverBuildingExtraPanelButton.extraBuildingsPanel.Show();
                    }
                }
                else if (currentlyHoveredUiObject.TryGetComponent(out ExtraBuildingsPanel extraBuildingsPanel))
                {
                    if (extraBuildingsPanel.IsHidden())
                    {
                        extraBuildingsPanel.Show();
                    }
                }
                else if (currentlyHoveredUiObject.TryGetComponent(out BuildingButton buildingButton))
                {
                    // Buttons flagged as extra-panel buttons leave the panels as they are; other
                    // building buttons close them all.
                    if(!buildingButton.isExtraPanelButton)
                        HideAll();
                }
            }
            else
            {
                HideAll();
            }
        }

        private void HideAll()
        {
            foreach (var extraBuildingsHoverButton in _extraBuildingsHoverButtons)
            {
                if (!extraBuildingsHoverButton.extraBuildingsPanel.IsHidden())
                {
                    extraBuildingsHoverButton.extraBuildingsPanel.Hide();
                }
            }
        }

        public override void LateStart()
        {
            base.LateStart();
            _extraBuildingsHoverButtons = new List<ExtraBuildingsHoverButton>();

            // Only tier3Buttons are scanned, and buttons without an ExtraBuildingsHoverButton
            // component are skipped.
            foreach (var button in UIHandler.Instance.tierBuildings.tier3Buttons)
            {
                if (button.TryGetComponent(out ExtraBuildingsHoverButton extraBuildingsHoverButton))
                {
                    _extraBuildingsHoverButtons.Add(extraBuildingsHoverButton);
                }
            }
        }

        /// <summary>
        /// Raycasts the pointer position onto the UI
        /// </summary>
        /// <returns>null if no UI hovered</returns>
        private GameObject GetCurrentlyHoveredUiObject()
        {
            // Uses the position from ControlsHandler; its z component is dropped when building the
            // 2D pointer position.
            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(ControlsHandler.Instance.GetMousePosition().x,
                ControlsHandler.Instance.GetMousePosition().y);
            List<RaycastResult> results = new();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            
            // RaycastAll sorts its results, so the first entry is the frontmost element under the
            // pointer.
            if (results.Count > 0)
            {
                return results[0].gameObject;
            }
            
            return null;
        }
    }
}
