/*
 * Each frame sets the CanvasScaler's scale factor so the reference resolution fits inside the
 * screen, multiplied by the static UiScaleFactor, which other code can change.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace View.UiHelpers
{
    public class UiScaler : MonoBehaviour
    {
        [SerializeField] private Vector2Int referenceResolution;
        public static float UiScaleFactor = 1f;
        
        private CanvasScaler _canvasScaler;
        
        private void Awake()
        {
            _canvasScaler = GetComponent<CanvasScaler>();
        }

        private void Update()
        {
            MatchExpand();
        }

        private void MatchExpand()
        {
            // The smaller ratio wins. For example, a 2560×1080 screen with a 1920×1080 reference
            // gives min(1.333, 1) = 1.
            float fitScale = Mathf.Min((float)Screen.width / referenceResolution.x, (float)Screen.height / referenceResolution.y);
            _canvasScaler.scaleFactor = fitScale * UiScaleFactor;
        }
    }
}
