/*
 * Base for handbook page components that take pointer down, enter and exit events. OnOpen and
 * OnClose record a state and activate or deactivate the page's GameObject. GetNavigationLink lets
 * subclasses find the ID of the TextMeshPro link under the mouse. Subclasses must supply Update
 * and the three pointer handlers.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using View.Handlers;

namespace Handbook.Content
{
    public abstract class PageComponentBase : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private PageState State { get; set; }
        private bool IsActive { get; set; }
        
        /// <summary>
        /// Virtual, so overriding pages should call the base to keep the state and the GameObject's
        /// active flag in step.
        /// </summary>
        public virtual void OnOpen()
        {
            SetState(PageState.Open, true);
            gameObject.SetActive(true);
        }

        public virtual void OnClose()
        {
            SetState(PageState.Closed, false);
            gameObject.SetActive(false);
        }

        private void SetState(PageState state, bool isActive)
        {
            State = state;
            IsActive = isActive;
        }

        protected string GetNavigationLink(TextMeshProUGUI textBody)
        {
            Vector3 mousePositon = ControlsHandler.Instance.GetMousePosition();
            // Uses Camera.main on every call, and the mouse position from ControlsHandler rather
            // than the event position.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(textBody, mousePositon, Camera.main);
            
            if (linkIndex > -1)
            {
                TMP_LinkInfo linkInfo = textBody.textInfo.linkInfo[linkIndex];
                return linkInfo.GetLinkID();
            }
            
            // An empty string means no link is under the pointer.
            return string.Empty;
        }

        protected abstract void Update();
        public abstract void OnPointerDown(PointerEventData eventData);
        public abstract void OnPointerEnter(PointerEventData eventData);
        public abstract void OnPointerExit(PointerEventData eventData);
    }
}
