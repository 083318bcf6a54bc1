// Stand-in for UnityEngine.UI.Selectable and ColorBlock: interactable state, transition colours as values, and selection through the current EventSystem.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public ColorBlock colors { get => m_Colors; set => m_Colors = value; }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null) return;
            es.SetSelectedGameObject(gameObject);
        }
    }

    [System.Serializable]
    public struct ColorBlock
    {
        [SerializeField] Color m_NormalColor;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
    }
}
