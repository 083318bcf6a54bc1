/*
 * Sets every active Image on this object and its children to opaque white when the Button is
 * interactable, and to fully transparent otherwise, each time CheckButton is called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WorldMap.UiHelpers
{
    public class MakeTransparentIfButtonDisabled : MonoBehaviour
    {
        public void CheckButton()
        {
            var button = GetComponent<Button>();
            var images = GetComponentsInChildren<Image>();

            foreach (var image in images)
            {
                image.color = button.interactable ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0f);
            }
        }
    }
}
