// Plain stand-in for Unity's Input System (no rendering): Keyboard and Mouse devices the host adds and drives by hand.
// A press or release shows in wasPressedThisFrame / wasReleasedThisFrame until the end of the next engine frame;
// mouse delta and scroll add up until then too.
using System;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's Key enum has many more keys and gives most of these members other numeric values, so
    /// a Key cast to int does not match Unity; here the values run from zero in the order listed,
    /// which the Keyboard array indexing relies on.
    /// </summary>
    public enum Key
    {
        None,
        Space, Minus, Equals,
        A, C, D, E, F, S, V, W, X, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        LeftShift, LeftArrow, RightArrow, UpArrow, DownArrow,
        NumpadPlus, NumpadMinus, F1, F2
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
        public KeyControl minusKey => this[Key.Minus];
        public KeyControl equalsKey => this[Key.Equals];
        public KeyControl aKey => this[Key.A];
        public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D];
        public KeyControl eKey => this[Key.E];
        public KeyControl fKey => this[Key.F];
        public KeyControl sKey => this[Key.S];
        public KeyControl vKey => this[Key.V];
        public KeyControl wKey => this[Key.W];
        public KeyControl xKey => this[Key.X];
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
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl numpadPlusKey => this[Key.NumpadPlus];
        public KeyControl numpadMinusKey => this[Key.NumpadMinus];
        public KeyControl f1Key => this[Key.F1];
        public KeyControl f2Key => this[Key.F2];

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
