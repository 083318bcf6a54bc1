// Stand-in for the Input System's Pointer and Mouse: position, buttons and scroll that the host and tests set with SetPosition/SetButton/SetScroll between frames.
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public class Pointer : InputDevice
    {
        static Pointer s_Current;

        /// <summary>The pointer last made current; the mouse unless another pointer was.</summary>
        public static Pointer current
        {
            get { if (s_Current == null) Mouse.current.MakeCurrent(); return s_Current; }
        }

        protected Pointer(string name) : base(name)
        {
            position = AddChild(new Vector2Control("position"));
        }

        public Vector2Control position { get; }

        public override void MakeCurrent() => s_Current = this;

        /// <summary>Host/test entry: moves the pointer (screen pixels, origin bottom left).</summary>
        public void SetPosition(Vector2 screenPosition) => position.WriteValue(screenPosition);
    }

    public class Mouse : Pointer
    {
        static Mouse s_Current;

        /// <summary>The mouse the game reads; one is created on first use.</summary>
        public static new Mouse current
        {
            get { if (s_Current == null) new Mouse().MakeCurrent(); return s_Current; }
        }

        public Mouse() : base("Mouse")
        {
            leftButton = AddChild(new ButtonControl("leftButton", "Left Button"));
            rightButton = AddChild(new ButtonControl("rightButton", "Right Button"));
            middleButton = AddChild(new ButtonControl("middleButton", "Middle Button"));
            scroll = AddChild(new Vector2Control("scroll", resetsEachFrame: true));
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        /// <summary>Scroll delta; reads as zero after the frame it arrived in.</summary>
        public Vector2Control scroll { get; }

        public override void MakeCurrent()
        {
            s_Current = this;
            base.MakeCurrent();
        }

        public void WarpCursorPosition(Vector2 position) => SetPosition(position);

        /// <summary>Host/test entry: presses or releases a button; the change counts for the next frame.</summary>
        public void SetButton(MouseButton button, bool down) => Button(button)?.SetPressed(down);

        /// <summary>Host/test entry: a scroll delta for the next frame.</summary>
        public void SetScroll(Vector2 delta) => scroll.WriteValue(delta);

        internal void Apply(MouseState state)
        {
            SetPosition(state.position);
            leftButton.SetPressed((state.buttons & (1 << (int)MouseButton.Left)) != 0);
            rightButton.SetPressed((state.buttons & (1 << (int)MouseButton.Right)) != 0);
            middleButton.SetPressed((state.buttons & (1 << (int)MouseButton.Middle)) != 0);
        }

        ButtonControl Button(MouseButton b)
        {
            switch (b)
            {
                case MouseButton.Left: return leftButton;
                case MouseButton.Right: return rightButton;
                case MouseButton.Middle: return middleButton;
                default: return null;
            }
        }
    }
}
