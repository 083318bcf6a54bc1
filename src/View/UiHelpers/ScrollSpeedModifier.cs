/*
 * On Start, sets the scroll sensitivity of the ScrollRect on this object to windowsModifier, 24.
 * The attributes ensure exactly one such component sits beside a ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers
{
    [RequireComponent(typeof(ScrollRect))]
    [DisallowMultipleComponent]
    public class ScrollSpeedModifier : MonoBehaviour
    {
        private float windowsModifier = 24f;
        private float macModifier = 1f;
        private float linuxModifier = -1000f;
        
        private void Start()
        {
            GetComponent<ScrollRect>().scrollSensitivity = windowsModifier;
        }
    }
}
