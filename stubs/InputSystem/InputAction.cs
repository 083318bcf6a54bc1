// Stand-in for the Input System's InputAction: an action bound to a control path such as "<Mouse>/leftButton"; while enabled it fires started/canceled as its control is actuated and released, and reads the control's state.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        readonly string m_Binding;
        bool m_Enabled;
        bool m_Actuated;

        /// <param name="binding">A control path "&lt;Layout&gt;/control[/child]" on the Keyboard, Mouse or Pointer; other layouts bind to nothing.</param>
        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            m_Binding = binding;
        }

        public string name { get; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            var c = Control();
            m_Actuated = c != null && c.IsActuated();
            InputSystem.s_EnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled) return;
            m_Enabled = false;
            InputSystem.s_EnabledActions.Remove(this);
            if (m_Actuated)
            {
                m_Actuated = false;
                canceled?.Invoke(new CallbackContext(this));
            }
        }

        /// <summary>The bound control's value; default while disabled or unbound.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            var c = m_Enabled ? Control() : null;
            if (c == null) return default;
            object value = c.ReadValueAsObject();
            return value is TValue v ? v : default;
        }

        public bool IsPressed() => m_Enabled && Control() is InputControl c && c.IsActuated();
        public bool WasPressedThisFrame() => m_Enabled && Control() is ButtonControl b && b.wasPressedThisFrame;
        public bool WasReleasedThisFrame() => m_Enabled && Control() is ButtonControl b && b.wasReleasedThisFrame;

        internal void OnControlChanged(InputControl changed)
        {
            var c = Control();
            if (c == null) return;
            bool bound = false;
            for (var p = changed; p != null && !bound; p = p.parent) bound = p == c;
            if (!bound) return;

            bool was = m_Actuated;
            m_Actuated = c.IsActuated();
            if (!was && m_Actuated) started?.Invoke(new CallbackContext(this));
            else if (was && !m_Actuated) canceled?.Invoke(new CallbackContext(this));
        }

        // Resolved on every use, so a device made current later is picked up.
        InputControl Control()
        {
            string path = m_Binding;
            if (string.IsNullOrEmpty(path) || path[0] != '<') return null;
            int close = path.IndexOf('>');
            if (close < 0) return null;
            string layout = path.Substring(1, close - 1);
            InputDevice device;
            if (layout.Equals("Keyboard", StringComparison.OrdinalIgnoreCase)) device = Keyboard.current;
            else if (layout.Equals("Mouse", StringComparison.OrdinalIgnoreCase)) device = Mouse.current;
            else if (layout.Equals("Pointer", StringComparison.OrdinalIgnoreCase)) device = Pointer.current;
            else return null;
            return device.FindChild(path.Substring(close + 1));
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action) { this.action = action; }

            public InputAction action { get; }
        }
    }
}
