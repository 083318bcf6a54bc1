/*
 * While the pointer is over this element, shows the shared hover popup with the localized text for
 * "Ui.PopupPanels." plus key, and hides it again on exit.
 */
using Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers.Panels
{
    public class PopupOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private string key;
        [SerializeField] private Vector2 offset;
        [SerializeField] private float pivotX;
        [SerializeField] private float pivotY = 0.5f;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The exit handler does nothing in touch mode, so the popup from the last touched
            // element is hidden here before the new one is shown.
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
            }

            // The offset is scaled by the length of the canvas scaler's localScale vector before
            // it is added to this element's position.
            MonoSingleton<UIHandler>.Instance.hoverPopup.ShowAtPosition(transform.position + (Vector3)offset * MonoSingleton<UIHandler>
                    .Instance.canvasScaler.GetComponent<RectTransform>().localScale.magnitude,
                MonoSingleton<StringsController>.Instance.GetStringOrDefault($"Ui.PopupPanels.{key}"),
                pivotX: this.pivotX, pivotY: this.pivotY);
        }

        public void OnPointerExit(PointerEventData eventData)
        {   
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode) return;

            MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
        }
    }
}
