/*
 * Caches the Button component on this object in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers
{
    public class TierButton : MonoBehaviour
    {
        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }
    }
}
