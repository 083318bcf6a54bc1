/*
 * A tooltip placed at a given point, with an optional icon and localized text. It hides itself on
 * Awake. ShowAtPosition moves it, plays the open sound only when it was hidden, shows or hides the
 * icon, sets the text through StringsController, and sets the pivot and child alignment.
 */
using Controller;
using Data;
using Framework;
using SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class HoverPopup : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI text;

        private UiTweener _uiTweener;
        private RectTransform _rectTransform;
        private VerticalLayoutGroup _layoutGroup;

        private StringsController stringsController;

        public bool IsHidden => _uiTweener.IsHidden;

        private void Awake()
        {
            _uiTweener = GetComponent<UiTweener>();
            _rectTransform = GetComponent<RectTransform>();
            _layoutGroup = GetComponent<VerticalLayoutGroup>();
            stringsController = MonoSingleton<StringsController>.Instance;

            _uiTweener.Hide(false, false);
        }

        public void ShowAtPosition(Vector3 position, string s, Sprite sprite = null, float pivotX = 0f, float pivotY = 0.5f)
        {
            _rectTransform.position = position;

            if (_uiTweener.IsHidden)
            {
                ScriptableObjectSingleton<AudioHolder>.Instance.tutorialPanelClose.Play();
                _uiTweener.Show();
            }

            if (sprite == null)
            {
                icon.gameObject.SetActive(false);
            }
            else
            {
                icon.gameObject.SetActive(true);
                icon.sprite = sprite;
            }

            SetTextAndUpdateFont(s);
            // The given position becomes the pivot point, so pivotX decides which way the popup
            // grows. With pivotX 0 it extends to the right with children aligned left; with pivotX
            // 1 or more it extends to the left with children aligned right.
            _rectTransform.pivot = new Vector2(pivotX, pivotY);
            _layoutGroup.childAlignment = pivotX >= 1f ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
        }

        public void SetTextAndUpdateFont(string newText)
        {
            text.text = newText;
            // The text field keeps whatever component SetUpFont returns, so later calls use that
            // one.
            text = stringsController.SetUpFont(text, true);
        }

        public void Hide()
        {
            _uiTweener.Hide(false, false);
        }
    }
}
