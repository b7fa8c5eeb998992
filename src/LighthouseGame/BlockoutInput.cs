/*
 * Reads the keyboard and mouse through the Input System's current devices and turns them into the
 * few values game code polls: a WASD move vector, scaled mouse look, named key presses, scroll,
 * shoot, aim and sprint. Every member first checks that its device exists and returns zero or
 * false if it does not. Nothing is cached, so each call reflects device state at that moment.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace LighthouseGame
{
    public static class BlockoutInput
    {
        public static Vector2 Move
        {
            get
            {
                var k = Keyboard.current;
                if (k == null) return Vector2.zero;
                // Opposite keys cancel out: holding D and A together gives x = 0.
                float x = (k.dKey.isPressed ? 1 : 0) - (k.aKey.isPressed ? 1 : 0);
                float y = (k.wKey.isPressed ? 1 : 0) - (k.sKey.isPressed ? 1 : 0);
                // Diagonals are clamped to length 1: W+D gives (1,1), magnitude about 1.414, which
                // is returned as about (0.707, 0.707), so diagonal movement is no faster than
                // straight movement.
                return Vector2.ClampMagnitude(new Vector2(x, y), 1);
            }
        }
        /// <summary>
        /// The raw pointer delta is scaled by 0.09, so a 100-pixel mouse move in one frame yields
        /// 9.
        /// </summary>
        public static Vector2 Look => Mouse.current == null ? Vector2.zero : Mouse.current.delta.ReadValue() * 0.09f;
        /// <summary>
        /// Names must match exactly and are case-sensitive, so "q" or "F12" falls to the default
        /// and returns false. A key reports true only on the frame it went down, and each digit
        /// also accepts its numpad key.
        /// </summary>
        public static bool Press(string key)
        {
            var k = Keyboard.current;
            if (k == null) return false;
            switch (key)
            {
                case "Q": return k.qKey.wasPressedThisFrame;
                case "E": return k.eKey.wasPressedThisFrame;
                case "F": return k.fKey.wasPressedThisFrame;
                case "1": return k.digit1Key.wasPressedThisFrame || k.numpad1Key.wasPressedThisFrame;
                case "2": return k.digit2Key.wasPressedThisFrame || k.numpad2Key.wasPressedThisFrame;
                case "3": return k.digit3Key.wasPressedThisFrame || k.numpad3Key.wasPressedThisFrame;
                case "4": return k.digit4Key.wasPressedThisFrame || k.numpad4Key.wasPressedThisFrame;
                case "5": return k.digit5Key.wasPressedThisFrame || k.numpad5Key.wasPressedThisFrame;
                case "F1": return k.f1Key.wasPressedThisFrame;
                case "F2": return k.f2Key.wasPressedThisFrame;
                case "F3": return k.f3Key.wasPressedThisFrame;
                case "F4": return k.f4Key.wasPressedThisFrame;
                case "F5": return k.f5Key.wasPressedThisFrame;
                case "F6": return k.f6Key.wasPressedThisFrame;
                case "F7": return k.f7Key.wasPressedThisFrame;
                case "F8": return k.f8Key.wasPressedThisFrame;
                case "F9": return k.f9Key.wasPressedThisFrame;
                case "F10": return k.f10Key.wasPressedThisFrame;
                case "F11": return k.f11Key.wasPressedThisFrame;
                case "Esc": return k.escapeKey.wasPressedThisFrame;
                case "Tab": return k.tabKey.wasPressedThisFrame;
                case "Space": return k.spaceKey.wasPressedThisFrame;
                case "Left": return k.leftArrowKey.wasPressedThisFrame;
                case "Right": return k.rightArrowKey.wasPressedThisFrame;
                default: return false;
            }
        }
        /// <summary>
        /// Only the vertical wheel axis is read.
        /// </summary>
        public static float Scroll => Mouse.current == null ? 0 : Mouse.current.scroll.ReadValue().y;
        /// <summary>
        /// Shoot fires only on the frame the button goes down, while Aim and Sprint stay true for
        /// as long as the button or key is held.
        /// </summary>
        public static bool Shoot => Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame;
        public static bool Aim => Mouse.current != null && Mouse.current.rightButton.isPressed;
        public static bool Sprint => Keyboard.current != null && (Keyboard.current.leftShiftKey.isPressed || Keyboard.current.rightShiftKey.isPressed);
    }
}
