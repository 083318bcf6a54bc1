// Stand-in for the Input System's EnhancedTouch (Touch, EnhancedTouchSupport): the active touches are whatever the host or tests set; off until enabled.
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        public static bool enabled { get; private set; }

        public static void Enable() => enabled = true;
        public static void Disable() { enabled = false; Touch.SetActiveTouches(); }
    }

    public struct Touch
    {
        static Touch[] s_Active = new Touch[0];

        /// <summary>Host/test entry: a touch as the device reports it this frame.</summary>
        public Touch(TouchPhase phase, Vector2 screenPosition, Vector2 delta = default, bool isTap = false)
        {
            this.phase = phase;
            this.screenPosition = screenPosition;
            this.delta = delta;
            this.isTap = isTap;
        }

        /// <summary>The touches in progress; empty while enhanced touch support is off.</summary>
        public static ReadOnlyArray<Touch> activeTouches => new ReadOnlyArray<Touch>(EnhancedTouchSupport.enabled ? s_Active : new Touch[0]);

        /// <summary>Host/test entry: replaces the active touches.</summary>
        public static void SetActiveTouches(params Touch[] touches) => s_Active = touches ?? new Touch[0];

        public TouchPhase phase { get; }
        public Vector2 screenPosition { get; }
        public Vector2 delta { get; }
        public bool isTap { get; }
        public bool began => phase == TouchPhase.Began;
        public bool ended => phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
    }
}
