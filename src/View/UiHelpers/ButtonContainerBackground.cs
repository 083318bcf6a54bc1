using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers
{
    /// <summary>
    /// The backing of a group of buttons (e.g. the powers): buttons register themselves in
    /// children, and the background shows only while at least one of them is shown.
    /// </summary>
    public class ButtonContainerBackground : MonoBehaviour
    {
        public List<GameObject> children = new List<GameObject>();

        [Tooltip("The image that backs the buttons; this object's own when left empty.")]
        [SerializeField] private Image background;

        private void Awake()
        {
            if (!background)
                background = GetComponent<Image>();
        }

        private void LateUpdate()
        {
            if (!background)
                return;

            var anyShown = false;
            foreach (var child in children)
            {
                if (child && child.activeSelf)
                {
                    anyShown = true;
                    break;
                }
            }

            if (background.enabled != anyShown)
                background.enabled = anyShown;
        }
    }
}
