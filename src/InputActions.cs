using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, in the shape the input system generates for an actions asset: one
/// map, "UI", with the pointer buttons, the pointer position, the scroll wheel and a second touch.
/// The actions start disabled.
/// </summary>
public class InputActions : IDisposable
{
    private readonly InputAction m_UI_LeftButton;
    private readonly InputAction m_UI_RightButton;
    private readonly InputAction m_UI_MiddleButton;
    private readonly InputAction m_UI_Click;
    private readonly InputAction m_UI_ScrollWheel;
    private readonly InputAction m_UI_SecondaryTouchContact;

    public InputActions()
    {
        m_UI_LeftButton = new InputAction("LeftButton", InputActionType.Button, "<Mouse>/leftButton");
        m_UI_RightButton = new InputAction("RightButton", InputActionType.Button, "<Mouse>/rightButton");
        m_UI_MiddleButton = new InputAction("MiddleButton", InputActionType.Button, "<Mouse>/middleButton");
        // Despite its name this reads the pointer position.
        m_UI_Click = new InputAction("Click", InputActionType.Value, "<Pointer>/position");
        m_UI_ScrollWheel = new InputAction("ScrollWheel", InputActionType.Value, "<Mouse>/scroll");
        m_UI_SecondaryTouchContact = new InputAction("SecondaryTouchContact", InputActionType.Button, "<Touchscreen>/touch1/press");
    }

    public void Dispose()
    {
        UI.Disable();
    }

    public UIActions UI => new UIActions(this);

    public struct UIActions
    {
        private readonly InputActions m_Wrapper;

        public UIActions(InputActions wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction LeftButton => m_Wrapper.m_UI_LeftButton;
        public InputAction RightButton => m_Wrapper.m_UI_RightButton;
        public InputAction MiddleButton => m_Wrapper.m_UI_MiddleButton;
        public InputAction Click => m_Wrapper.m_UI_Click;
        public InputAction ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
        public InputAction SecondaryTouchContact => m_Wrapper.m_UI_SecondaryTouchContact;

        public void Enable()
        {
            foreach (var action in All)
                action.Enable();
        }

        public void Disable()
        {
            foreach (var action in All)
                action.Disable();
        }

        private InputAction[] All => new[]
        {
            LeftButton, RightButton, MiddleButton, Click, ScrollWheel, SecondaryTouchContact
        };
    }
}
