using Data;
using Framework;
using Model;
using UnityEngine.EventSystems;
using Utils.UiAnimation;
using View.Handlers;

namespace View.UiHelpers
{
    public class ExtraBuildingsHoverButton : UnityEngine.MonoBehaviour, IPointerClickHandler, IPointerEnterHandler,
        IPointerExitHandler
    {
        public ExtraBuildingsPanel extraBuildingsPanel;

        /// <summary>
        /// The uiHandler and type arguments are not used here; the panel is created empty and
        /// hidden.
        /// </summary>
        public void Init(UIHandler uiHandler, Type type)
        {
            extraBuildingsPanel = Instantiate(
                ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.extraBuildingsPanel,
                transform);
            extraBuildingsPanel.transform.localPosition = UnityEngine.Vector3.zero;
            extraBuildingsPanel.Hide();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (extraBuildingsPanel.IsHidden())
            {
                extraBuildingsPanel.Show();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (extraBuildingsPanel.IsHidden())
            {
                extraBuildingsPanel.Show();
            }
        }

        /// <summary>
        /// When the pointer leaves the button while the panel is visible, the panel gets the same
        /// 0.1 second delayed hide as when the pointer leaves it, so the info popup can still keep it.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!extraBuildingsPanel.IsHidden())
            {
                extraBuildingsPanel.GetComponent<UiTweener>().HideDelayed(0.1f);
            }
        }
    }
}
