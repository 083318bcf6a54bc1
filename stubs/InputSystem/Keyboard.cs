// Stand-in for the Input System's Key and Keyboard: one KeyControl per key; the host and tests press and release keys with SetKey between frames.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0,
        Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus,
        /// <summary>
        /// There is no Key.Equals after Minus here, so from A on each key's numeric value is one
        /// lower than in the Input System's enum.
        /// </summary>
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        static Keyboard s_Current;

        /// <summary>The keyboard the game reads; one is created on first use.</summary>
        public static Keyboard current
        {
            // Unlike the Input System, where current stays null until a keyboard device has been
            // added, this stub makes a new keyboard current on first read.
            get { if (s_Current == null) new Keyboard().MakeCurrent(); return s_Current; }
        }

        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();
        int m_KeysDown;

        public Keyboard() : base("Keyboard")
        {
            anyKey = AddChild(new AnyKeyControl());
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                if (k == Key.None) continue;
                m_Keys[k] = AddChild(new KeyControl(k, ControlName(k), DisplayName(k)));
            }
        }

        public override void MakeCurrent() => s_Current = this;

        public KeyControl this[Key key] =>
            m_Keys.TryGetValue(key, out var c) ? c : throw new ArgumentOutOfRangeException(nameof(key));

        /// <summary>Host/test entry: presses or releases a key; the change counts for the next frame.</summary>
        public void SetKey(Key key, bool down)
        {
            var control = this[key];
            if (control.isPressed == down) return;
            m_KeysDown += down ? 1 : -1;
            control.SetPressed(down);
            anyKey.SetPressed(m_KeysDown > 0);
        }

        public AnyKeyControl anyKey { get; }
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl gKey => this[Key.G];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl backquoteKey => this[Key.Backquote];

        // Control names: letters in lower case, top-row digits as the digit ("1"), other keys in camel case ("leftArrow").
        static string ControlName(Key k)
        {
            string n = k.ToString();
            if (k >= Key.Digit1 && k <= Key.Digit0) return n.Substring(5);
            return char.ToLowerInvariant(n[0]) + n.Substring(1);
        }

        // Display names: the key's name with its words spaced ("Left Arrow", "A", "1").
        static string DisplayName(Key k)
        {
            string n = k.ToString();
            if (k >= Key.Digit1 && k <= Key.Digit0) return n.Substring(5);
            var sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                if (i > 0 && char.IsUpper(n[i]) && !char.IsUpper(n[i - 1])) sb.Append(' ');
                sb.Append(n[i]);
            }
            return sb.ToString();
        }
    }
}
