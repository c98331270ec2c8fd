// Stand-in for Unity's Input System package: action maps, actions and their bindings.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's enum also has PassThrough; this stub offers only Value and Button.
    /// </summary>
    public enum InputActionType { Value, Button }

    public class InputAction
    {
        /// <summary>
        /// Empty in this stub, unlike Unity's context, which carries the action, its phase and
        /// ReadValue; handlers here must read values from the action itself.
        /// </summary>
        public struct CallbackContext { }

        const float PressPoint = 0.5f;
        static readonly List<InputAction> _enabled = new List<InputAction>();

        readonly string _name;
        readonly InputActionType _type;
        // Each binding (a control or a composite) reads a value; the strongest drives the action.
        internal readonly List<Func<Vector2>> _bindings = new List<Func<Vector2>>();
        Vector2 _value;
        bool _inProgress;
        bool _performed;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Internal here, so actions come only from a map's AddAction; Unity's InputAction also has
        /// a public constructor.
        /// </summary>
        internal InputAction(string name, InputActionType type)
        {
            _name = name;
            _type = type;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = _inProgress ? _value : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2))
                return (TValue)(object)value;
            if (typeof(TValue) == typeof(float))
                return (TValue)(object)value.magnitude;
            throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name + " from action " + _name);
        }

        /// <summary>
        /// Internal in this stub, so only InputActionMap.Enable reaches it, while Unity's
        /// InputAction.Enable is public.
        /// </summary>
        internal void Enable()
        {
            if (_enabled.Contains(this))
                return;
            _enabled.Add(this);
            // Buttons already held when enabled count only after a release; values start from their state.
            _value = _type == InputActionType.Button ? Read() : Vector2.zero;
            _inProgress = _performed = false;
        }

        Vector2 Read()
        {
            Vector2 strongest = Vector2.zero;
            foreach (Func<Vector2> binding in _bindings)
            {
                Vector2 value = binding();
                if (value.sqrMagnitude > strongest.sqrMagnitude)
                    strongest = value;
            }
            return strongest;
        }

        // Once a frame, after the devices took the host's state.
        internal static void UpdateAll()
        {
            for (int i = 0; i < _enabled.Count; i++)
                _enabled[i].Update();
        }

        void Update()
        {
            Vector2 value = Read();
            Vector2 previous = _value;
            _value = value;
            if (value == Vector2.zero)
            {
                if (_inProgress)
                {
                    _inProgress = _performed = false;
                    Fire(canceled);
                }
                return;
            }
            if (_type == InputActionType.Button)
            {
                // Started when actuated from rest, performed when past the press point.
                if (!_inProgress && previous == Vector2.zero)
                {
                    _inProgress = true;
                    Fire(started);
                }
                bool pressed = value.magnitude >= PressPoint;
                if (_inProgress && pressed && !_performed)
                    Fire(performed);
                _performed = _inProgress && pressed;
                return;
            }
            if (!_inProgress)
            {
                _inProgress = true;
                Fire(started);
            }
            if (value != previous)
                Fire(performed);
        }

        // An exception in a callback is logged and the other callbacks still run.
        static void Fire(Action<CallbackContext> handlers)
        {
            if (handlers == null)
                return;
            foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
            {
                try { handler(new CallbackContext()); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> _actions = new List<InputAction>();

        // The name only labels the map.
        public InputActionMap(string name = null) { }

        public void Enable()
        {
            foreach (InputAction action in _actions)
                action.Enable();
        }
    }

    public static class InputActionSetupExtensions
    {
        public struct BindingSyntax { }

        public struct CompositeSyntax
        {
            readonly Dictionary<string, Func<Vector2>> _parts;

            internal CompositeSyntax(Dictionary<string, Func<Vector2>> parts) { _parts = parts; }

            public CompositeSyntax With(string name, string binding)
            {
                _parts[name] = Control(binding);
                return this;
            }
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default)
        {
            InputAction action = new InputAction(name, type);
            map._actions.Add(action);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path)
        {
            action._bindings.Add(Control(path));
            return new BindingSyntax();
        }

        // Only "2DVector" (digital, normalized): parts up, down, left, right.
        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            if (composite != "2DVector")
                throw new NotSupportedException("Composite " + composite);
            Dictionary<string, Func<Vector2>> parts = new Dictionary<string, Func<Vector2>>(StringComparer.OrdinalIgnoreCase);
            float Part(string name) => parts.TryGetValue(name, out Func<Vector2> read) && read().magnitude >= 0.5f ? 1f : 0f;
            action._bindings.Add(() => new Vector2(Part("right") - Part("left"), Part("up") - Part("down")).normalized);
            return new CompositeSyntax(parts);
        }

        static Func<Vector2> Control(string path)
        {
            (InputDevice device, string control) = InputDevice.Resolve(path);
            return () => device.Read(control);
        }
    }
}
