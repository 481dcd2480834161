// Stand-in for UnityEngine.InputSystem (Input System): action assets, maps, actions and the callbacks a caller triggers as a device would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> maps = new List<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(maps.ToArray());

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException(actionNameOrId);

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Maps are matched by name only here; the Input System also accepts a map's id.
            var map = maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "'");
            return map;
        }

        public InputAction FindAction(string actionNameOrId)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0) return FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            return maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
        }

        public void RemoveAllBindingOverrides() => maps.ForEach(m => m.RemoveAllBindingOverrides());

        /// <summary>
        /// Each entry carries only action, id and path; the Input System's JSON also writes
        /// interactions and processors for every overridden binding.
        /// </summary>
        public string SaveBindingOverridesAsJson()
        {
            var list = new List<Override>();
            foreach (var map in maps)
                foreach (var action in map.actions)
                    foreach (var b in action.bindings)
                        if (b.overridePath != null) list.Add(new Override { action = map.name + "/" + action.name, id = b.id.ToString(), path = b.overridePath });
            return JsonSerializer.Serialize(new Overrides { bindings = list });
        }

        public void LoadBindingOverridesFromJson(string json)
        {
            RemoveAllBindingOverrides();
            foreach (var o in JsonSerializer.Deserialize<Overrides>(json).bindings ?? new List<Override>())
            {
                var action = FindAction(o.action);
                int index = action?.bindings.IndexOf(b => b.id.ToString() == o.id) ?? -1;
                if (index >= 0) action.ApplyBindingOverride(index, o.path);
            }
        }

        private class Overrides { public List<Override> bindings { get; set; } }
        private class Override { public string action { get; set; } public string id { get; set; } public string path { get; set; } }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> list = new List<InputAction>();

        public InputActionMap(string name = null) => this.name = name;

        public string name { get; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(list.ToArray());

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId) ?? throw new KeyNotFoundException(actionNameOrId);

        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            list.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId) => list.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == actionNameOrId);

        public void Enable() => list.ForEach(a => a.Enable());
        public void Disable() => list.ForEach(a => a.Disable());
        public void RemoveAllBindingOverrides() => list.ForEach(a => a.RemoveAllBindingOverrides());
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> list = new List<InputBinding>();
        private double startTime;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionType type { get; }
        public bool enabled => phase != InputActionPhase.Disabled;
        public InputActionPhase phase { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(list.ToArray());

        /// <summary>
        /// Only performed and canceled exist here; the Input System also raises started when an
        /// action begins, which nothing here signals.
        /// </summary>
        public event Action<CallbackContext> performed, canceled;

        public void Enable()
        {
            if (!enabled) phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            Release();
            phase = InputActionPhase.Disabled;
        }

        public void AddBinding(string path) => AddBinding(new InputBinding(path));

        public void AddBinding(InputBinding binding)
        {
            binding.action = name;
            if (binding.id == Guid.Empty) binding.id = Guid.NewGuid();
            list.Add(binding);
        }

        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = list[bindingIndex];
            b.overridePath = path;
            list[bindingIndex] = b;
        }

        public void RemoveBindingOverride(int bindingIndex) => ApplyBindingOverride(bindingIndex, null);

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < list.Count; i++) RemoveBindingOverride(i);
        }

        /// <summary>Host entry: a control bound to this action is actuated with this value (started unless already going, then performed unless perform is false).</summary>
        public void Trigger(object value, bool perform = true)
        {
            if (!enabled) return;
            if (type != InputActionType.PassThrough && phase == InputActionPhase.Waiting)
            {
                startTime = Time.realtimeSinceStartupAsDouble;
                phase = InputActionPhase.Started;
            }
            if (perform) Raise(performed, InputActionPhase.Performed, value);
        }

        /// <summary>Host entry: the control is let go (canceled).</summary>
        public void Release()
        {
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Raise(canceled, InputActionPhase.Canceled, null);
            if (enabled) phase = InputActionPhase.Waiting;
        }

        private void Raise(Action<CallbackContext> handlers, InputActionPhase newPhase, object value)
        {
            phase = newPhase;
            handlers?.Invoke(new CallbackContext(newPhase, value, startTime));
        }

        public readonly struct CallbackContext
        {
            private readonly object value;

            internal CallbackContext(InputActionPhase phase, object value, double startTime)
            {
                this.phase = phase;
                this.value = value;
                this.startTime = startTime;
            }

            public InputActionPhase phase { get; }
            public double startTime { get; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            /// <summary>
            /// A value of another type is converted when the target is primitive, or else gives
            /// default; the Input System throws when the requested type does not match the control.
            /// </summary>
            public TValue ReadValue<TValue>() where TValue : struct =>
                value is TValue v ? v : value is IConvertible c && typeof(TValue).IsPrimitive ? (TValue)c.ToType(typeof(TValue), null) : default;

            /// <summary>
            /// The press point is fixed at 0.5 here; the Input System takes it from the default
            /// button press point in its settings.
            /// </summary>
            public bool ReadValueAsButton() => value is Vector2 v ? v.magnitude >= 0.5f : value is IConvertible c && c.ToSingle(null) >= 0.5f;
        }
    }

    public struct InputBinding
    {
        [Flags]
        public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public InputBinding(string path) : this() => this.path = path;

        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public void Set(InputAction action) => this.action = action;

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
    }
}
