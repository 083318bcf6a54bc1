/*
 * Gives a button a reaction to clicks while it is not interactable. On Awake it needs a Button and
 * a UiTweener on the same object, and it builds a transparent child Image stretched over the
 * button. Update shows that overlay only while the button is not interactable. A click that lands
 * on the overlay is handled here by triggering the tweener's effects.
 */
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class DisabledButtonFeedback : MonoBehaviour, IPointerClickHandler
    {
        private Button _button;
        private UiTweener _uiTweener;
        private Image _raycastTarget;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _uiTweener = GetComponent<UiTweener>();

            // Without either component, the behaviour disables itself and skips building the
            // overlay, so Update never reads the null fields.
            if (_button == null)
            {
                enabled = false;
                Debug.LogError($"No button found on {typeof(DisabledButtonFeedback)} {gameObject}");
                return;
            }

            if (_uiTweener == null)
            {
                enabled = false;
                Debug.LogError($"No uiTweener found on {typeof(DisabledButtonFeedback)} {gameObject}");
                return;
            }

            var feedbackObject = new GameObject("Disabled Button Feedback",
                typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            // Making it the last sibling means it is drawn over, and hit before, the button's
            // other children. ignoreLayout keeps a parent layout group from positioning it.
            feedbackObject.transform.SetParent(_button.transform);
            feedbackObject.transform.SetAsLastSibling();

            var layoutElement = feedbackObject.GetComponent<LayoutElement>();
            layoutElement.ignoreLayout = true;

            var rectTransform = feedbackObject.GetComponent<RectTransform>();
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.SetScale(1);

            _raycastTarget = feedbackObject.GetComponent<Image>();
            _raycastTarget.sprite = null;
            // The clear colour makes it invisible, while raycastTarget keeps it catching pointer
            // events over the button.
            _raycastTarget.color = Color.clear;
            _raycastTarget.raycastTarget = true;
        }

        private void Update()
        {
            if (_button.interactable)
            {
                if (_raycastTarget.gameObject.activeInHierarchy)
                {
                    _raycastTarget.gameObject.SetActive(false);
                }

                return;
            }

            if (!_button.interactable && !_raycastTarget.gameObject.activeInHierarchy)
            {
                _raycastTarget.gameObject.SetActive(true);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_raycastTarget.gameObject.activeInHierarchy)
            {
                return;
            }

            _uiTweener.TriggerEffects();
        }
    }
}
