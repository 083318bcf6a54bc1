/*
 * A handbook tab button that asks HandbookStateManager to navigate to its page identifier when
 * clicked. It can also snap its RectTransform between two preset anchored positions. All fields
 * are serialized but hidden in the Inspector, so they are not edited by hand there.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Handbook.Content
{
    public class NavigationTabComponent : MonoBehaviour
    {
        [SerializeField, HideInInspector] private string pageIdentifier;
        [SerializeField, HideInInspector] private int pageNumber;
        [SerializeField, HideInInspector] private Button navigationButton;
        [SerializeField, HideInInspector] private HandbookStateManager handbookStateManager;
        [SerializeField, HideInInspector] private Vector2 positivePosition;
        [SerializeField, HideInInspector] private Vector2 negativePosition;
        [SerializeField, HideInInspector] private RectTransform navTabRect;

        public int PageNumber => pageNumber;

        public void SetPositivePosition()
        {
            navTabRect.anchoredPosition = positivePosition;
        }

        public void SetNegativePosition()
        {
            navTabRect.anchoredPosition = negativePosition;
        }

        private void Start()
        {
            navigationButton = GetComponent<Button>();
            // The lambda reads pageIdentifier when the click happens, not when the listener is
            // added in Start.
            navigationButton.onClick.AddListener(() => { handbookStateManager.NavigationTabOnClick(pageIdentifier); });
        }
    }
}
