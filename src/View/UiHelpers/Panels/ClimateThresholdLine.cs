/*
 * Marker on a climate bar whose line and pip icon both take one colour for a met condition and
 * another for an unmet one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace View.UiHelpers.Panels
{
    public class ClimateThresholdLine : MonoBehaviour
    {
        public RectTransform rectTransform;
        public Image PipIcon;

        [SerializeField] private Color CompletedColour;
        [SerializeField] private Color NotCompletedColour;

        Image _line;

        /// <summary>
        /// Caches this object's RectTransform and Image so the panel can position the marker and
        /// SetColor can tint it.
        /// </summary>
        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            _line = GetComponent<Image>();
        }

        public void SetColor(bool completed)
        {
            _line.color = completed ? CompletedColour : NotCompletedColour;
            PipIcon.color = completed ? CompletedColour : NotCompletedColour;
        }
    }
}
