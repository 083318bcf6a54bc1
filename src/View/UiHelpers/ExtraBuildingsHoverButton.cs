using Data;
using Framework;
using Model;
using UnityEngine.EventSystems;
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
        /// Hide is called only when the panel already reports hidden; a visible panel is left to
        /// close through its own pointer-exit delay.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (extraBuildingsPanel.IsHidden())
            {
                extraBuildingsPanel.Hide();
            }
        }
    }
}
