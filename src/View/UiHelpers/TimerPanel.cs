/*
 * Holds serialized references to a text field and a UiTweener for this panel.
 */
using TMPro;
using UnityEngine;
using Utils.UiAnimation;

namespace View.UiHelpers
{
    public class TimerPanel : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private UiTweener uiTweener;
    }
}
