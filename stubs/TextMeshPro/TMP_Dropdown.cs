// Stand-in for TextMeshPro's TMP_Dropdown: an option list and a selected index (kept within the list) whose change fires onValueChanged; the caption shows the selected option's text.
// A click opens the list in front of the canvas (an item toggle an option, below the dropdown) over a blocker; a click on an item chooses it, either closes the list.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData(string text) { m_Text = text; }

            public string text => m_Text;
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] TMP_Text m_ItemText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        GameObject m_List, m_Blocker;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public void Show()
        {
            if (m_List != null || !IsActive() || !interactable) return;
            var root = GetComponentInParent<Canvas>();
            for (var c = root; c != null; c = c.transform.parent != null ? c.transform.parent.GetComponentInParent<Canvas>() : null) root = c;
            if (root == null) return;
            m_Blocker = Layer("Blocker", root.transform, 29999);
            var blocker = (RectTransform)m_Blocker.transform;
            blocker.anchorMin = Vector2.zero;
            blocker.anchorMax = Vector2.one;
            blocker.sizeDelta = Vector2.zero;
            m_Blocker.AddComponent<Image>();
            m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
            m_List = Layer("Dropdown List", transform, 30000);
            var size = ((RectTransform)transform).rect.size;
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject($"Item {i}: {m_Options[i].text}", typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                ((RectTransform)item.transform).sizeDelta = size;
                ((RectTransform)item.transform).anchoredPosition = new Vector2(0f, -(i + 1) * size.y);
                item.AddComponent<Image>();
                int index = i;
                var toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                toggle.onValueChanged.AddListener(_ => { value = index; Hide(); });
            }
        }

        public void Hide()
        {
            // The list goes at once here, unlike TextMeshPro, which fades the list out and
            // destroys it after a short delay.
            if (m_List != null) Destroy(m_List);
            if (m_Blocker != null) Destroy(m_Blocker);
            m_List = m_Blocker = null;
        }

        /// <summary>A child with a canvas of its own, sorted in front of the others, that takes the pointer.</summary>
        static GameObject Layer(string name, Transform parent, int order)
        {
            var layer = new GameObject(name, typeof(RectTransform));
            layer.transform.SetParent(parent, false);
            var canvas = layer.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = order;
            layer.AddComponent<GraphicRaycaster>();
            return layer;
        }

        void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (var o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
