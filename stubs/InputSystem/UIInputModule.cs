// Stand-in for the Input System's InputSystemUIInputModule: each frame the pointer's position is raycast into the UI and the frontmost hit is hovered (enter/exit).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public override void Process()
        {
            var system = GetComponent<EventSystem>();
            var data = new PointerEventData(system) { position = Pointer.current.position.ReadValue() };
            var hits = new List<RaycastResult>();
            system.RaycastAll(data, hits);
            data.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : default;
            HandlePointerExitAndEnter(data, hits.Count > 0 ? hits[0].gameObject : null);
        }
    }
}
