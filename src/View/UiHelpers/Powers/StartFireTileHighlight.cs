/*
 * Attaches a screen-space icon to a placed start-fire tile. Awake creates the icon under the UI
 * canvas. Every frame, Update projects the tile's PlusY-shifted world position to screen space and
 * scales the icon by the camera's ortho ratio. OnDestroy removes the icon, because the icon is not
 * a child of this object.
 */
using Framework;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using View.Handlers;

namespace View.UiHelpers.Powers
{
    /// <summary>
    /// The view for a start fire power's tile highlight after the power has been placed.
    /// </summary>
    public class StartFireTileHighlight : MonoBehaviour
    {
        [SerializeField] private Image iconPrefab;
        [SerializeField] private float minScale = 1f;
        /// <summary>
        /// Update lerps between minScale and maxScale by OrthoRatio, so with both at their default
        /// of 1 the scale stays at 1 unless they are set in the inspector.
        /// </summary>
        [SerializeField] private float maxScale = 1.0f;

        private Image _icon;

        public Image Icon => _icon;

        private void Awake()
        {
            if (MonoSingleton<UIHandler>.Instance == null)
            {
                Debug.LogError(
                    "[StartFireTileHighlight] WARNING: Unable to locate UIHandler can not set parent transform for fire starter icon");
                // When this early return is taken, _icon stays null.
                return;
            }

            _icon = Instantiate(iconPrefab, MonoSingleton<UIHandler>.Instance.canvasGroup.transform);
        }

        private void Update()
        {
            _icon.transform.position = Camera.main!.WorldToScreenPoint(transform.position.PlusY());
            _icon.transform.localScale =
                Vector3.one * Mathf.Lerp(minScale, maxScale, MonoSingleton<CameraController>.Instance.OrthoRatio);
        }

        private void OnDestroy()
        {
            // The icon is parented to the canvas, so it must be destroyed here by hand, and the
            // check skips this when Awake never created it.
            if (_icon && _icon.gameObject)
            {
                Destroy(_icon.gameObject);
            }
        }
    }
}
