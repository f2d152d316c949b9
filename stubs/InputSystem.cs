// Plain stand-in for Unity's Input System (no rendering): Keyboard and Mouse devices the host adds and drives by hand.
// A press or release shows in wasPressedThisFrame / wasReleasedThisFrame until the end of the next engine frame;
// mouse delta and scroll add up until then too.
using System;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space, Enter, Tab, Backquote, Minus, Equals, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftCtrl,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        NumpadPlus, NumpadMinus,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    // Unity keeps this in UnityEngine.InputSystem.LowLevel; here it names a button for the host's Press/Release.
    public enum MouseButton
    {
        Left,
        Right,
        Middle
    }

    public class ButtonControl
    {
        private bool _isPressed;
        private bool _pressedThisFrame;
        private bool _releasedThisFrame;

        public bool isPressed => _isPressed;
        public bool wasPressedThisFrame => _pressedThisFrame;
        public bool wasReleasedThisFrame => _releasedThisFrame;

        public float ReadValue() => _isPressed ? 1f : 0f;

        internal void SetPressed(bool pressed)
        {
            if (pressed == _isPressed)
                return;
            _isPressed = pressed;
            if (pressed)
                _pressedThisFrame = true;
            else
                _releasedThisFrame = true;
        }

        internal void EndFrame()
        {
            _pressedThisFrame = false;
            _releasedThisFrame = false;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(Key key) => keyCode = key;

        public Key keyCode { get; }
    }

    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public abstract class InputDevice
    {
        protected InputDevice()
        {
            EngineHost.FrameEnded += OnFrameEnded;
            EngineHost.Unloaded += OnUnloaded;
        }

        private protected abstract void OnFrameEnded();

        private protected virtual void OnUnloaded()
        {
            EngineHost.FrameEnded -= OnFrameEnded;
            EngineHost.Unloaded -= OnUnloaded;
        }
    }

    public class Keyboard : InputDevice
    {
        private readonly KeyControl[] _keys;

        private Keyboard()
        {
            Key[] all = Enum.GetValues<Key>();
            _keys = new KeyControl[all.Length];
            foreach (Key key in all)
                _keys[(int)key] = new KeyControl(key);
        }

        public static Keyboard current { get; private set; }

        public KeyControl this[Key key] => _keys[(int)key];

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl backquoteKey => this[Key.Backquote];
        public KeyControl minusKey => this[Key.Minus];
        public KeyControl equalsKey => this[Key.Equals];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl aKey => this[Key.A];
        public KeyControl bKey => this[Key.B];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G];
        public KeyControl hKey => this[Key.H];
        public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J];
        public KeyControl kKey => this[Key.K];
        public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P];
        public KeyControl qKey => this[Key.Q];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl tKey => this[Key.T];
        public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];
        public KeyControl zKey => this[Key.Z];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6];
        public KeyControl digit7Key => this[Key.Digit7];
        public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl digit0Key => this[Key.Digit0];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus];
        public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl numpad0Key => this[Key.Numpad0];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl numpad4Key => this[Key.Numpad4];
        public KeyControl numpad5Key => this[Key.Numpad5];
        public KeyControl numpad6Key => this[Key.Numpad6];
        public KeyControl numpad7Key => this[Key.Numpad7];
        public KeyControl numpad8Key => this[Key.Numpad8];
        public KeyControl numpad9Key => this[Key.Numpad9];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];
        public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4];
        public KeyControl f5Key => this[Key.F5];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7];
        public KeyControl f8Key => this[Key.F8];
        public KeyControl f9Key => this[Key.F9];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl f11Key => this[Key.F11];
        public KeyControl f12Key => this[Key.F12];

        // ---- Host side -------------------------------------------------------

        /// <summary>Adds a keyboard; it becomes Keyboard.current until the scene is unloaded.</summary>
        public static Keyboard Add() => current = new Keyboard();

        public void Press(Key key) => this[key].SetPressed(true);

        public void Release(Key key) => this[key].SetPressed(false);

        public void Press(string keyName) => Press(KeyFromName(keyName));

        public void Release(string keyName) => Release(KeyFromName(keyName));

        /// <summary>
        /// Key by name, case-insensitive: the Key names ("space", "w", "digit1", "equals", "f1", "leftShift",
        /// "numpadPlus", "upArrow") or a single digit ("1"). Throws ArgumentException for an unknown name.
        /// </summary>
        public static Key KeyFromName(string keyName)
        {
            if (TryGetKey(keyName, out Key key))
                return key;
            throw new ArgumentException("Unknown key name: " + keyName, nameof(keyName));
        }

        public static bool TryGetKey(string keyName, out Key key)
        {
            key = Key.None;
            if (string.IsNullOrEmpty(keyName))
                return false;
            if (keyName.Length == 1 && char.IsDigit(keyName[0]))
                keyName = "Digit" + keyName;
            return char.IsLetter(keyName[0])
                && Enum.TryParse(keyName, true, out key)
                && key != Key.None;
        }

        private protected override void OnFrameEnded()
        {
            foreach (KeyControl key in _keys)
                key.EndFrame();
        }

        private protected override void OnUnloaded()
        {
            base.OnUnloaded();
            if (current == this)
                current = null;
        }
    }

    public class Mouse : InputDevice
    {
        private Mouse()
        {
        }

        public static Mouse current { get; private set; }

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();

        // ---- Host side -------------------------------------------------------

        /// <summary>Adds a mouse; it becomes Mouse.current until the scene is unloaded.</summary>
        public static Mouse Add() => current = new Mouse();

        /// <summary>Moves the pointer to a screen position; the move adds to this frame's delta.</summary>
        public void SetPosition(Vector2 screenPosition)
        {
            delta.value += screenPosition - position.value;
            position.value = screenPosition;
        }

        /// <summary>Adds raw motion to this frame's delta without moving the pointer.</summary>
        public void AddDelta(Vector2 motion) => delta.value += motion;

        /// <summary>Adds wheel motion to this frame's scroll (positive y scrolls up).</summary>
        public void AddScroll(float y) => scroll.value += new Vector2(0f, y);

        public void Press(MouseButton button) => Button(button).SetPressed(true);

        public void Release(MouseButton button) => Button(button).SetPressed(false);

        private ButtonControl Button(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Right: return rightButton;
                case MouseButton.Middle: return middleButton;
                default: return leftButton;
            }
        }

        private protected override void OnFrameEnded()
        {
            leftButton.EndFrame();
            rightButton.EndFrame();
            middleButton.EndFrame();
            delta.value = Vector2.zero;
            scroll.value = Vector2.zero;
        }

        private protected override void OnUnloaded()
        {
            base.OnUnloaded();
            if (current == this)
                current = null;
        }
    }
}
