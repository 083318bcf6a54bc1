/*
 * Wraps a UiTweener and a text field. Show starts the show animation and sets the text to the
 * localized string for a key, and Hide plays the hide animation.
 */
using Controller;
using TMPro;
using UnityEngine;
using Utils;
using Utils.UiAnimation;

namespace View.UiHelpers.Panels
{
    public class PopupPanel : MonoBehaviour
    {
        [SerializeField] private UiTweener uiTweener;
        [SerializeField] private TextMeshProUGUI text;

        public UiTweener UITweener => uiTweener;

        public void Show(string key)
        {
            uiTweener.Show();
            text.text = MonoSingleton<StringsController>.Instance.GetStringOrDefault(key);
        }

        public void Hide()
        {
            uiTweener.Hide();
        }
    }
}
