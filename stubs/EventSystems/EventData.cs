// Stand-in for UnityEngine.EventSystems event data (BaseEventData, PointerEventData, RaycastResult): plain records of one UI event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// Ignores the event system, which Unity keeps for currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public int depth;
        public Vector2 screenPosition;

        public override string ToString() => gameObject == null ? "" : $"Name: {gameObject.name}, Module: {module}, Depth: {depth}";
    }
}
