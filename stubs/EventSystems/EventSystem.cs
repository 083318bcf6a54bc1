// Stand-in for UnityEngine.EventSystems.EventSystem, BaseRaycaster and BaseInputModule: the current event system, the selected object (with OnSelect/OnDeselect),
// UI raycasts through every active raycaster, and each frame its input module's pass (pointer enter and exit to the UI under the pointer).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The event system enabled last.</summary>
        public static EventSystem current => s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;

        GameObject m_Selected;
        bool m_SelectionGuard;

        public GameObject currentSelectedGameObject => m_Selected;

        protected virtual void OnEnable() { s_Systems.Remove(this); s_Systems.Add(this); }
        protected virtual void OnDisable() { s_Systems.Remove(this); }

        /// <summary>Each frame the current event system lets its input module process the input.</summary>
        protected virtual void Update()
        {
            if (current == this) GetComponent<BaseInputModule>()?.Process();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) return;
            if (selected == m_Selected) return;
            m_SelectionGuard = true;
            try
            {
                if (m_Selected != null)
                    foreach (var h in m_Selected.GetComponents<IDeselectHandler>()) h.OnDeselect(pointer);
                m_Selected = selected;
                if (m_Selected != null)
                    foreach (var h in m_Selected.GetComponents<ISelectHandler>()) h.OnSelect(pointer);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>Asks every active raycaster for hits at the event's position; the frontmost hit comes first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Equal orders keep the order the raycasters were enabled in.
            foreach (var r in System.Linq.Enumerable.OrderByDescending(BaseRaycaster.s_Active.ToArray(), r => r.sortOrderPriority))
            {
                if (r == null || !r.IsActive()) continue;
                r.Raycast(eventData, raycastResults);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Active = new List<BaseRaycaster>();

        public virtual int sortOrderPriority => 0;

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected virtual void OnEnable() { if (!s_Active.Contains(this)) s_Active.Add(this); }
        protected virtual void OnDisable() { s_Active.Remove(this); }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        List<GameObject> m_Hovered = new List<GameObject>();

        public abstract void Process();

        /// <summary>What the pointer is over now: the target and its parents. Those no longer under it get exit (from the old
        /// target up), then those newly under it get enter (from the target up); the parents both share get neither.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData eventData, GameObject target)
        {
            var hovered = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent) hovered.Add(t.gameObject);
            foreach (var go in m_Hovered)
                if (go != null && !hovered.Contains(go))
                    foreach (var h in go.GetComponents<IPointerExitHandler>()) h.OnPointerExit(eventData);
            var before = m_Hovered;
            m_Hovered = hovered;
            foreach (var go in hovered)
                if (!before.Contains(go))
                    foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(eventData);
        }
    }
}
