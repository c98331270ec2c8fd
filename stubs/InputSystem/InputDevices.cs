// Stand-in for Unity's Input System package: the devices and the state of their controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        // Value of each actuated control by name (buttons and axes read its length), set each frame from the host.
        internal readonly Dictionary<string, Vector2> _state = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

        internal Vector2 Read(string control) => _state.TryGetValue(control, out Vector2 value) ? value : Vector2.zero;

        // "<Keyboard>/space" -> Keyboard.current and "space".
        internal static (InputDevice device, string control) Resolve(string path)
        {
            int end = path.IndexOf(">/", StringComparison.Ordinal);
            if (!path.StartsWith('<') || end < 0)
                throw new ArgumentException("Not a control path: " + path);
            InputDevice device = path.Substring(1, end - 1).ToLowerInvariant() switch
            {
                "keyboard" => Keyboard.current,
                "mouse" => Mouse.current,
                "gamepad" => Gamepad.current,
                _ => throw new ArgumentException("No device for " + path)
            };
            return (device, path.Substring(end + 2));
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; } = new Gamepad();
    }

    // No touchscreen is connected here.
    public class Touchscreen : InputDevice
    {
        public static Touchscreen current => null;
        public ReadOnlyArray<TouchControl> touches { get; } = new ReadOnlyArray<TouchControl>(new TouchControl[0]);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; internal set; }
    }

    public class TouchPressControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 _value;
        public Vector2 ReadValue() => _value;
    }

    public class TouchControl
    {
        public TouchPressControl press { get; } = new TouchPressControl();
        public Vector2Control position { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue>
    {
        readonly TValue[] _array;

        internal ReadOnlyArray(TValue[] array) { _array = array; }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)_array).GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    // Enhanced touch is never enabled here (no touchscreen); the type keeps the namespace.
    public static class EnhancedTouchSupport { }
}
