/*
 * Relays EventSystem pointer down and up events on this object to the public PointerDown and
 * PointerUp delegates, so other code can subscribe without implementing the handler interfaces.
 * Events with no subscriber are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace View.UiHelpers
{
    public class PointerClickHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public Action PointerDown;
        public Action PointerUp;

        public void OnPointerDown(PointerEventData eventData)
        {
            PointerDown?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PointerUp?.Invoke();
        }
    }
}
