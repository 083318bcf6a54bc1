// Stand-in for the Input System's static InputSystem and TouchPhase: queued device state is applied at once (it counts for the next frame), and onAnyButtonPress reports every button that goes down.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }

    public static class InputSystem
    {
        static readonly ControlObservable s_AnyButtonPress = new ControlObservable();
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();

        /// <summary>Reports each button or key of any device when it goes down.</summary>
        public static IObservable<InputControl> onAnyButtonPress => s_AnyButtonPress;

        public static void QueueStateEvent(InputDevice device, MouseState state)
        {
            if (device is Mouse mouse) mouse.Apply(state);
        }

        internal static void OnControlChanged(InputControl control)
        {
            foreach (var action in s_EnabledActions.ToArray()) action.OnControlChanged(control);
            if (control is ButtonControl button && !(control is AnyKeyControl) && button.isPressed)
                s_AnyButtonPress.Publish(control);
        }

        sealed class ControlObservable : IObservable<InputControl>
        {
            readonly List<IObserver<InputControl>> m_Observers = new List<IObserver<InputControl>>();

            public IDisposable Subscribe(IObserver<InputControl> observer)
            {
                m_Observers.Add(observer);
                return new Subscription(() => m_Observers.Remove(observer));
            }

            public void Publish(InputControl control)
            {
                foreach (var o in m_Observers.ToArray()) o.OnNext(control);
            }
        }

        sealed class Subscription : IDisposable
        {
            Action m_Dispose;
            public Subscription(Action dispose) { m_Dispose = dispose; }
            public void Dispose() { m_Dispose?.Invoke(); m_Dispose = null; }
        }
    }
}
