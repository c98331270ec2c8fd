// Stand-in for Unity's Input System package: the host holds and releases controls; each frame
// the devices take that state and the enabled actions update.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static partial class Host
    {
        static readonly Dictionary<string, Vector2> _held = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> _released = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A button reads 1 (the length of the value), a stick or delta reads Vector2.up.
        public static void Hold(string controlPath) => Hold(controlPath, Vector2.up);

        public static void Hold(string controlPath, Vector2 value)
        {
            InputDevice.Resolve(controlPath);
            _held[controlPath] = value;
        }

        public static void Release(string controlPath)
        {
            if (_held.Remove(controlPath)) _released.Add(controlPath);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterInput() => Engine.InputUpdate += UpdateInput;

        // A control released and held again since the last frame is first seen released, as its
        // queued events would show it.
        static void UpdateInput()
        {
            if (_released.Overlaps(_held.Keys)) Apply(_released);
            _released.Clear();
            Apply(null);
        }

        static void Apply(HashSet<string> leaveOut)
        {
            Keyboard.current._state.Clear();
            Mouse.current._state.Clear();
            Gamepad.current._state.Clear();
            foreach (KeyValuePair<string, Vector2> held in _held)
            {
                if (leaveOut != null && leaveOut.Contains(held.Key)) continue;
                (InputDevice device, string control) = InputDevice.Resolve(held.Key);
                device._state[control] = held.Value;
            }
            InputAction.UpdateAll();
        }
    }
}
