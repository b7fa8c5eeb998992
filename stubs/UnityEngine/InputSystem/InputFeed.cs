// Stand-in for the Unity Input System: the host's feed of keys, mouse buttons and moves, applied at the start of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.StandIn
{
    public static class InputFeed
    {
        // The keyboard's key control names, as the Input System names them.
        internal static readonly string[] KeyNames = "abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString())
            .Concat(Enumerable.Range(0, 10).Select(i => "digit" + i))
            .Concat(Enumerable.Range(0, 10).Select(i => "numpad" + i))
            .Concat(Enumerable.Range(1, 12).Select(i => "f" + i))
            .Concat(new[]
            {
                "escape", "tab", "space", "enter", "backspace", "delete", "home", "end", "pageUp", "pageDown",
                "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt",
                "upArrow", "downArrow", "leftArrow", "rightArrow", "numpadEnter", "minus", "equals", "comma", "period",
                "slash", "backquote", "quote", "semicolon", "leftBracket", "rightBracket", "backslash", "insert",
            }).ToArray();

        private static readonly string[] s_MouseButtons = { "leftButton", "rightButton", "middleButton" };
        private static readonly List<Action> s_Queue = new();
        internal static readonly List<InputAction> Actions = new();
        internal static Keyboard Keyboard { get; private set; } = new();
        internal static Mouse Mouse { get; private set; } = new();

        static InputFeed()
        {
            Runtime.FrameStarted += BeginFrame;
            Runtime.Resetting += Reset;
        }

        public static bool IsKey(string name) => Array.IndexOf(KeyNames, name) >= 0;

        public static void Press(string control) => QueueButton(control, true);
        public static void Release(string control) => QueueButton(control, false);

        private static void QueueButton(string control, bool down)
        {
            if (!IsKey(control) && Array.IndexOf(s_MouseButtons, control) < 0)
                throw new ArgumentException($"'{control}' is neither a key nor a mouse button", nameof(control));
            s_Queue.Add(() =>
            {
                if (!IsKey(control)) ((ButtonControl)Mouse.Find(control)).Set(down);
                else
                {
                    Keyboard.Key(control).Set(down);
                    Keyboard.m_AnyKey.Set(down || KeyNames.Any(k => Keyboard.Key(k).isPressed));
                }
            });
        }

        public static void MoveMouse(Vector2 delta) => s_Queue.Add(() =>
        {
            Mouse.delta.Set(Mouse.delta.ReadValue() + delta);
            Vector2 position = Mouse.position.ReadValue() + delta;
            Mouse.position.Set(new Vector2(Mathf.Clamp(position.x, 0f, Screen.width), Mathf.Clamp(position.y, 0f, Screen.height)));
        });

        public static void Scroll(Vector2 delta) => s_Queue.Add(() => Mouse.scroll.Set(Mouse.scroll.ReadValue() + delta));

        public static void SetPointer(Vector2 position) => s_Queue.Add(() => Mouse.position.Set(position));

        // "<Keyboard>/e", "<Mouse>/scroll/y", "<Pointer>/position": the control, or null for another device or an unknown control.
        internal static InputControl Resolve(string path)
        {
            int end = path?.IndexOf(">/") ?? -1;
            // Only the "<layout>/control" form resolves here; an absolute path such as
            // "/Keyboard/e", which Unity accepts, gives null in this stub.
            if (end < 0 || path[0] != '<') return null;
            InputControl device = path[1..end].ToLowerInvariant() switch
            {
                "keyboard" => Keyboard,
                "mouse" or "pointer" => Mouse,
                _ => null,
            };
            return device?.Find(path[(end + 2)..]);
        }

        private static void BeginFrame()
        {
            foreach (InputControl control in Keyboard.Descendants().Concat(Mouse.Descendants()))
                if (control is ButtonControl button) button.m_Down = button.m_Up = false;
            Mouse.delta.Set(Vector2.zero);
            Mouse.scroll.Set(Vector2.zero);
            Action[] changes = s_Queue.ToArray();
            s_Queue.Clear();
            foreach (Action change in changes) change();
            foreach (InputAction action in Actions.ToArray())
                if (action.enabled) action.Update();
        }

        private static void Reset()
        {
            s_Queue.Clear();
            foreach (InputAction action in Actions.ToArray()) action.Forget();
            Actions.Clear();
            Keyboard = new Keyboard();
            Mouse = new Mouse();
        }
    }
}
