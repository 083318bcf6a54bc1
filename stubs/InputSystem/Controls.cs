// Stand-in for the Input System's controls (ButtonControl, KeyControl, AxisControl, Vector2Control, TouchPhaseControl): values the host or tests set; "this frame" is the engine stand-in's frame after the change (Time.frameCount + 1 at the moment of the change), as the engine applies queued input at the start of the next frame.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        bool m_Pressed;
        int m_PressFrame = -1, m_ReleaseFrame = -1;

        public ButtonControl(string name, string displayName = null) : base(name, displayName) { }

        public bool isPressed => m_Pressed;
        public bool wasPressedThisFrame => m_PressFrame == Time.frameCount;
        public bool wasReleasedThisFrame => m_ReleaseFrame == Time.frameCount;

        public override float ReadValue() => m_Pressed ? 1f : 0f;
        internal override void WriteValue(float value) => SetPressed(value >= 0.5f);

        internal virtual void SetPressed(bool down)
        {
            if (down == m_Pressed) return;
            m_Pressed = down;
            if (down) m_PressFrame = Time.frameCount + 1;
            else m_ReleaseFrame = Time.frameCount + 1;
            NotifyChanged();
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(Key key, string name, string displayName) : base(name, displayName) { keyCode = key; }

        public Key keyCode { get; }
    }

    /// <summary>Pressed while any key of its keyboard is down.</summary>
    public class AnyKeyControl : ButtonControl
    {
        public AnyKeyControl() : base("anyKey", "Any Key") { }
    }

    public class AxisControl : InputControl<float>
    {
        float m_Value;
        readonly bool m_ResetsEachFrame;
        int m_Frame = -1;

        /// <param name="resetsEachFrame">A delta (such as scrolling) that reads as 0 after the frame it arrived in.</param>
        public AxisControl(string name, bool resetsEachFrame = false) : base(name) { m_ResetsEachFrame = resetsEachFrame; }

        public override float ReadValue() => m_ResetsEachFrame && m_Frame != Time.frameCount ? 0f : m_Value;

        internal override void WriteValue(float value)
        {
            m_Value = value;
            m_Frame = Time.frameCount + 1;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2Control(string name, bool resetsEachFrame = false) : base(name)
        {
            x = AddChild(new AxisControl("x", resetsEachFrame));
            y = AddChild(new AxisControl("y", resetsEachFrame));
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());

        internal override void WriteValue(Vector2 value)
        {
            x.WriteValue(value.x);
            y.WriteValue(value.y);
            NotifyChanged();
        }
    }

    public class TouchPhaseControl : InputControl<TouchPhase>
    {
        TouchPhase m_Value;

        public TouchPhaseControl(string name) : base(name) { }

        public override TouchPhase ReadValue() => m_Value;
        internal override void WriteValue(TouchPhase value) => m_Value = value;
    }
}
