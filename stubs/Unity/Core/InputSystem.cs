// Stand-in for Unity's Input System package: keyboard, mouse and gamepad state set by the stand-in.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal bool down;
        internal int pressFrame = -1, releaseFrame = -1;

        public bool isPressed { get { return down; } }
        public bool wasPressedThisFrame { get { return pressFrame == Time.frameCount; } }
        public bool wasReleasedThisFrame { get { return releaseFrame == Time.frameCount; } }
        public float ReadValue() { return down ? 1f : 0f; }

        internal void Set(bool pressed)
        {
            if (pressed == down) return;
            down = pressed;
            if (pressed) pressFrame = Time.frameCount; else releaseFrame = Time.frameCount;
        }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() { return value; }
        public float x { get { return value.x; } }
        public float y { get { return value.y; } }
    }
}

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        public bool added { get; internal set; } = true;
    }

    public sealed class Keyboard : InputDevice
    {
        /// <summary>
        /// Never null in this stub, because a keyboard exists from the start. In Unity,
        /// Keyboard.current is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A key by its control name ("c", "digit1", "enter", "space", "escape", ...).</summary>
        internal KeyControl this[string control]
        {
            get
            {
                if (!keys.TryGetValue(control, out KeyControl k)) keys[control] = k = new KeyControl { name = control.ToLowerInvariant() };
                return k;
            }
        }

        /// <summary>Text typed this frame (the stand-in's `type` action), as onTextInput would deliver it.</summary>
        internal string typed = "";

        public KeyControl cKey { get { return this["c"]; } }
        public KeyControl escapeKey { get { return this["escape"]; } }
        public KeyControl backspaceKey { get { return this["backspace"]; } }
        public KeyControl digit1Key { get { return this["digit1"]; } }
        public KeyControl digit2Key { get { return this["digit2"]; } }
        public KeyControl digit3Key { get { return this["digit3"]; } }
        public KeyControl digit4Key { get { return this["digit4"]; } }
        public KeyControl digit5Key { get { return this["digit5"]; } }
        public KeyControl enterKey { get { return this["enter"]; } }
        public KeyControl numpadEnterKey { get { return this["numpadEnter"]; } }
        public KeyControl spaceKey { get { return this["space"]; } }
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control { name = "position" };
        public Vector2Control delta { get; } = new Vector2Control { name = "delta" };
        public Vector2Control scroll { get; } = new Vector2Control { name = "scroll" };
        public ButtonControl leftButton { get; } = new ButtonControl { name = "leftButton" };

        /// <summary>Moves the pointer to a screen position, as a user's move does.</summary>
        public void WarpCursorPosition(Vector2 position) { UnityEngine.StandIn.StandInInput.MouseMove(position); }
    }

    /// <summary>No gamepad is plugged in unless the stand-in connects one.</summary>
    public sealed class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        public ButtonControl buttonSouth { get; } = new ButtonControl { name = "buttonSouth" };
    }
}
