// Stand-in for the Unity Input System: the keyboard, mouse (the pointer) and touch screen with their controls, set by InputFeed.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly Dictionary<string, InputControl> m_Children = new(StringComparer.OrdinalIgnoreCase);

        internal InputControl(string name, InputControl parent)
        {
            if (parent is not null) parent.m_Children[name] = this;
        }

        // A control path below this control, such as "scroll/y" (names are case-insensitive, as in binding paths).
        internal InputControl Find(string path)
        {
            InputControl control = this;
            foreach (string part in path.Split('/'))
                if (!control.m_Children.TryGetValue(part, out control)) return null;
            return control;
        }

        internal IEnumerable<InputControl> Descendants()
        {
            foreach (InputControl child in m_Children.Values)
            {
                yield return child;
                foreach (InputControl below in child.Descendants()) yield return below;
            }
        }

        // The value an action reads: x alone for a one-axis control.
        internal virtual Vector2 Value => Vector2.zero;
        internal virtual bool IsVector => false;
    }

    public class Keyboard : InputControl
    {
        /// <summary>
        /// Internal here; Unity's Keyboard exposes this control as the public anyKey property.
        /// </summary>
        internal readonly ButtonControl m_AnyKey;

        internal Keyboard() : base("Keyboard", null)
        {
            m_AnyKey = new ButtonControl("anyKey", this);
            foreach (string key in InputFeed.KeyNames) new KeyControl(key, this);
        }

        /// <summary>
        /// Never null here, since a keyboard always exists; Unity gives null when none is present.
        /// </summary>
        public static Keyboard current => InputFeed.Keyboard;

        internal KeyControl Key(string name) => (KeyControl)m_Children[name];

        /// <summary>
        /// Only these keys have properties here; Unity's Keyboard has one for every key, such as
        /// bKey or enterKey, though the other keys still exist here as controls.
        /// </summary>
        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl eKey => Key("e");
        public KeyControl fKey => Key("f");
        public KeyControl qKey => Key("q");
        public KeyControl sKey => Key("s");
        public KeyControl wKey => Key("w");
        public KeyControl digit1Key => Key("digit1");
        public KeyControl digit2Key => Key("digit2");
        public KeyControl digit3Key => Key("digit3");
        public KeyControl digit4Key => Key("digit4");
        public KeyControl digit5Key => Key("digit5");
        public KeyControl numpad1Key => Key("numpad1");
        public KeyControl numpad2Key => Key("numpad2");
        public KeyControl numpad3Key => Key("numpad3");
        public KeyControl numpad4Key => Key("numpad4");
        public KeyControl numpad5Key => Key("numpad5");
        public KeyControl f1Key => Key("f1");
        public KeyControl f2Key => Key("f2");
        public KeyControl f3Key => Key("f3");
        public KeyControl f4Key => Key("f4");
        public KeyControl f5Key => Key("f5");
        public KeyControl f6Key => Key("f6");
        public KeyControl f7Key => Key("f7");
        public KeyControl f8Key => Key("f8");
        public KeyControl f9Key => Key("f9");
        public KeyControl f10Key => Key("f10");
        public KeyControl f11Key => Key("f11");
        public KeyControl escapeKey => Key("escape");
        public KeyControl tabKey => Key("tab");
        public KeyControl spaceKey => Key("space");
        public KeyControl leftArrowKey => Key("leftArrow");
        public KeyControl rightArrowKey => Key("rightArrow");
        public KeyControl leftShiftKey => Key("leftShift");
        public KeyControl rightShiftKey => Key("rightShift");
    }

    public class Pointer : InputControl
    {
        internal Pointer(string name) : base(name, null) => position = new Vector2Control("position", this);

        public static Pointer current => InputFeed.Mouse;
        /// <summary>
        /// Pointer here has only position; Unity's Pointer also has delta, press and pressure.
        /// </summary>
        public Vector2Control position { get; }
    }

    public class Mouse : Pointer
    {
        internal Mouse() : base("Mouse")
        {
            delta = new Vector2Control("delta", this);
            scroll = new Vector2Control("scroll", this);
            leftButton = new ButtonControl("leftButton", this);
            rightButton = new ButtonControl("rightButton", this);
            middleButton = new ButtonControl("middleButton", this);
            position.Set(new Vector2(Screen.width / 2f, Screen.height / 2f));
        }

        public static new Mouse current => InputFeed.Mouse;
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
    }

    // A desktop without a touch screen: current is always null, and no Touchscreen is ever made.
    public class Touchscreen : Pointer
    {
        private Touchscreen() : base("Touchscreen") => primaryTouch = new TouchControl("primaryTouch", this);

        public static new Touchscreen current => null;
        public TouchControl primaryTouch { get; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl
    {
        internal float m_Value;

        internal AxisControl(string name, InputControl parent) : base(name, parent) { }

        internal override Vector2 Value => new(m_Value, 0f);
    }

    public class ButtonControl : AxisControl
    {
        internal bool m_Down, m_Up;

        internal ButtonControl(string name, InputControl parent) : base(name, parent) { }

        public bool isPressed => m_Value >= 0.5f;
        public bool wasPressedThisFrame => m_Down;
        public bool wasReleasedThisFrame => m_Up;

        internal void Set(bool pressed)
        {
            if (pressed == isPressed) return;
            m_Value = pressed ? 1f : 0f;
            if (pressed) m_Down = true;
            else m_Up = true;
        }
    }

    public class KeyControl : ButtonControl
    {
        internal KeyControl(string name, InputControl parent) : base(name, parent) { }
    }

    public class Vector2Control : InputControl
    {
        private readonly AxisControl m_X, m_Y;

        internal Vector2Control(string name, InputControl parent) : base(name, parent)
        {
            m_X = new AxisControl("x", this);
            m_Y = new AxisControl("y", this);
        }

        public Vector2 ReadValue() => new(m_X.m_Value, m_Y.m_Value);
        internal void Set(Vector2 value) => (m_X.m_Value, m_Y.m_Value) = (value.x, value.y);
        internal override Vector2 Value => ReadValue();
        internal override bool IsVector => true;
    }

    public class TouchControl : InputControl
    {
        internal TouchControl(string name, InputControl parent) : base(name, parent)
        {
            press = new ButtonControl("press", this);
            position = new Vector2Control("position", this);
        }

        public ButtonControl press { get; }
        public Vector2Control position { get; }
    }
}
