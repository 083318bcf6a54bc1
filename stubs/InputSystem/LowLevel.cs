// Stand-in for the Input System's low-level state API (InputState.Change, MouseState, MouseButton, InputUpdateType): writes state into a device's controls.
namespace UnityEngine.InputSystem.LowLevel
{
    public enum InputUpdateType { None = 0 }

    public enum MouseButton { Left = 0, Right = 1, Middle = 2 }

    public struct MouseState
    {
        public Vector2 position;
        public ushort buttons;

        public MouseState WithButton(MouseButton button, bool state = true)
        {
            int bit = 1 << (int)button;
            if (state) buttons |= (ushort)bit;
            else buttons &= (ushort)~bit;
            return this;
        }
    }

    public static class InputState
    {
        /// <summary>Writes a value into a control; like any other input change it counts for the next frame.</summary>
        public static void Change<TValue>(InputControl<TValue> control, TValue value, InputUpdateType updateType = default)
            where TValue : struct
            => control.WriteValue(value);
    }
}
