/*
 * Base behaviour for pop-ups that, in touch mode, treat a tap outside the UI as a pointer exit.
 * Start subscribes to TouchUIHandler.TapNotOverUI and OnDestroy unsubscribes. The tap calls the
 * overridable OnPointerExitFunctions. Entering the pop-up in touch mode hides the shared hover
 * popup. Subclasses overriding Start should call the base so the subscription happens.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace View.UiHelpers
{
    public class TouchablePopUp : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected virtual void Start()
        {
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<TouchUIHandler>.Instance.TapNotOverUI += OnTapNotOverUI;
            }
        }

        private void OnDestroy()
        {
            // The singletons can already be gone during scene teardown, so unsubscribing is
            // skipped then. Touch mode is read again here, so it must match the value seen in
            // Start for the handler to be removed.
            if (MonoSingleton<SelectionHandler>.Instance == null || MonoSingleton<TouchUIHandler>.Instance == null)
            {
                return;
            }
            
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<TouchUIHandler>.Instance.TapNotOverUI -= OnTapNotOverUI;
            }
        }

        protected virtual void OnPointerExitFunctions()
        {
        }

        private void OnTapNotOverUI(Vector2 tapPosition)
        {
            OnPointerExitFunctions();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                MonoSingleton<UIHandler>.Instance.hoverPopup.Hide();
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
