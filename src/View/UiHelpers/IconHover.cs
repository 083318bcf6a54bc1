/*
 * Tints an icon's background while the pointer is over it and shows the icon's localized name in
 * the hover popup of the current scene. In the main scene that popup belongs to UIHandler; in the
 * world map it belongs to WorldMapSceneHandler. Leaving the icon restores the default colour and
 * hides that popup.
 */
using Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using WorldMap;

namespace View.UiHelpers
{
    public class IconHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color hoverColor;

        /// <summary>
        /// The key passed to StringsController.GetStringOrDefault for the popup text.
        /// </summary>
        public string nameKey;

        private Image _background;
        private RectTransform _rectTransform;

        private void Awake()
        {
            _background = GetComponent<Image>();
            _rectTransform = GetComponent<RectTransform>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _background.color = hoverColor;

            // The bool cast uses Unity's object check, so a missing or destroyed handler skips the
            // popup.
            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain &&
                (bool) MonoSingleton<View.Handlers.UIHandler>.Instance)
            {
                // The popup point sits a third of the icon's width to the right and half its
                // height up from its position. A 90 by 60 icon gives an offset of 30, 30, and
                // pivot 0, 0.5 makes the popup extend right from there.
                MonoSingleton<View.Handlers.UIHandler>.Instance.hoverPopup.ShowAtPosition(
                    _rectTransform.position +
                    new Vector3(_rectTransform.GetLocalWidth() / 3f, _rectTransform.GetLocalHeight() / 2f),
                    MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(nameKey, false),
                    null,
                    0, 0.5f);
            }
            else if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneWorldMap &&
                     (bool) MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                MonoSingleton<WorldMapSceneHandler>.Instance.hoverPopup.ShowAtPosition(
                    _rectTransform.position +
                    new Vector3(_rectTransform.GetLocalWidth() / 3f, _rectTransform.GetLocalHeight() / 2f),
                    MonoSingleton<Controller.StringsController>.Instance.GetStringOrDefault(nameKey, false),
                    null,
                    0, 0.5f);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _background.color = defaultColor;

            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain &&
                (bool) MonoSingleton<View.Handlers.UIHandler>.Instance)
            {
                MonoSingleton<View.Handlers.UIHandler>.Instance.hoverPopup.Hide();
            }
            else if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneWorldMap &&
                     (bool) MonoSingleton<WorldMapSceneHandler>.Instance)
            {
                MonoSingleton<WorldMapSceneHandler>.Instance.hoverPopup.Hide();
            }
        }
    }
}
