// Stand-in for the Input System's InputControl, InputControl<T> and InputDevice: named controls in a tree under a device, holding state that the host or tests set.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputControl> m_Children = new List<InputControl>();
        string m_DisplayName;

        protected InputControl(string name, string displayName = null)
        {
            this.name = name;
            m_DisplayName = displayName;
        }

        public string name { get; }
        public string displayName => m_DisplayName ?? name;
        internal InputControl parent { get; private set; }

        public abstract object ReadValueAsObject();

        /// <summary>True when the control is away from its default state (a pressed button, a non-zero value).</summary>
        internal abstract bool IsActuated();

        internal T AddChild<T>(T child) where T : InputControl
        {
            child.parent = this;
            m_Children.Add(child);
            return child;
        }

        internal InputControl FindChild(string relativePath)
        {
            InputControl c = this;
            foreach (var part in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                InputControl next = null;
                foreach (var child in c.m_Children)
                    if (string.Equals(child.name, part, StringComparison.OrdinalIgnoreCase)) { next = child; break; }
                if (next == null) return null;
                c = next;
            }
            return c;
        }

        /// <summary>Tells enabled actions and the any-button listeners that this control's state changed.</summary>
        internal void NotifyChanged() => InputSystem.OnControlChanged(this);

        public override string ToString() => parent == null ? name : parent + "/" + name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string name, string displayName = null) : base(name, displayName) { }

        public abstract TValue ReadValue();
        internal abstract void WriteValue(TValue value);

        public override object ReadValueAsObject() => ReadValue();
        internal override bool IsActuated() => !EqualityComparer<TValue>.Default.Equals(ReadValue(), default);
    }

    public abstract class InputDevice : InputControl
    {
        protected InputDevice(string name) : base(name) { }

        public override object ReadValueAsObject() => null;
        internal override bool IsActuated() => false;

        public abstract void MakeCurrent();
    }
}
