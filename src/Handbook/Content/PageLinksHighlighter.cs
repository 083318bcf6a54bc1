/*
 * While the pointer is over this component, each Update asks LinkUtilities to highlight the link
 * under the mouse, keeping the Link state between frames. On exit it restores the last highlighted
 * range and clears the remembered index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Handbook.Content
{
    public class PageLinksHighlighter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Color32 linkHighlightColor = new Color32(255, 0, 0, 127);
        [SerializeField] private TextMeshProUGUI content;

        private bool onText;

        private Camera mainCamera;

        private LinkUtilities.Link prevLink;

        private void Start()
        {
            mainCamera = Camera.main;
            // -1 marks "no link", so the first frames off any link return early without
            // recoloring.
            prevLink = new LinkUtilities.Link(-1);
        }

        private void Update()
        {
            if (onText)
            {
                LinkUtilities.HighLightLink(content, linkHighlightColor, ref prevLink, mainCamera);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onText = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onText = false;
            LinkUtilities.ChangeTextColor(prevLink.PrevCharacter, prevLink.PrevCharacterLength, prevLink.OriginalColor,
                content);
            // Resetting the index makes the next entry re-highlight even the same link.
            prevLink.PrevIndex = -1;
        }
    }
}
