// Stand-in for UnityEngine.UI.Slider: value kept within min/max (rounded when wholeNumbers); a change through value fires onValueChanged;
// a pointer pressed or dragged on an active, interactable slider sets the value at the pointer, along its rect from left (min) to right (max).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }

        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        public override void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);

        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        /// <summary>
        /// Any pointer button sets the value here, measured across this slider's own rect from left
        /// to right with the outermost canvas's camera; Unity's slider answers only the left
        /// button, measures along its handle area in its set direction and uses the event's press
        /// camera.
        /// </summary>
        void UpdateDrag(PointerEventData eventData)
        {
            if (!IsActive() || !interactable) return;
            Camera cam = null; // the outermost canvas's: none for an overlay
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas c) cam = c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera;
            var rect = (RectTransform)transform;
            if (rect.rect.width <= 0f || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, cam, out var local)) return;
            value = Mathf.Lerp(m_MinValue, m_MaxValue, Mathf.Clamp01((local.x - rect.rect.x) / rect.rect.width));
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = m_MinValue <= m_MaxValue ? Mathf.Clamp(input, m_MinValue, m_MaxValue) : Mathf.Clamp(input, m_MaxValue, m_MinValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }
}
