// Stand-in for the Unity Input System: action assets (read from their JSON), maps, actions that evaluate their bindings each frame, and PlayerInput.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's InputActionType also has PassThrough; it is missing here, so FromJson reads that
    /// type as Value.
    /// </summary>
    public enum InputActionType { Value, Button }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public sealed class InputAction
    {
        private const float PressPoint = 0.5f;

        // One binding: a control path, or a composite ("2DVector") with its parts (up/down/left/right).
        internal sealed class Binding
        {
            internal string Path;
            internal List<(string part, string path)> Parts;
        }

        internal readonly List<Binding> m_Bindings = new();
        private InputActionPhase m_Phase;
        private Vector2 m_Value;
        private bool m_Vector, m_Held, m_PressedThisFrame, m_ReleasedThisFrame;

        /// <summary>
        /// This constructor is internal, so actions come only from FromJson; Unity's InputAction
        /// has a public constructor and can take bindings in code.
        /// </summary>
        internal InputAction(string name, InputActionType type) => (this.name, this.type) = (name, type);

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            m_Phase = InputActionPhase.Waiting;
            // A button held while enabling fires on its next press; values are checked on the next frame.
            (m_Value, m_Vector) = type == InputActionType.Button ? ReadBindings() : (Vector2.zero, false);
            m_Held = m_Value.magnitude >= PressPoint;
            InputFeed.Actions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (m_Phase is InputActionPhase.Started or InputActionPhase.Performed) Raise(InputActionPhase.Canceled);
            Forget();
        }

        internal void Forget()
        {
            enabled = false;
            m_Phase = InputActionPhase.Disabled;
            m_Value = Vector2.zero;
            m_Held = m_PressedThisFrame = m_ReleasedThisFrame = false;
            InputFeed.Actions.Remove(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(m_Value, m_Vector, this) : default;
        /// <summary>
        /// Unity's InputAction also has IsPressed, WasReleasedThisFrame and triggered; this stub
        /// has only this per-frame query.
        /// </summary>
        public bool WasPressedThisFrame() => enabled && m_PressedThisFrame;

        // Called by InputFeed once a frame, after the host's changes are applied.
        internal void Update()
        {
            m_PressedThisFrame = m_ReleasedThisFrame = false;
            Vector2 last = m_Value;
            bool wasHeld = m_Held;
            (m_Value, m_Vector) = ReadBindings();
            m_Held = m_Value.magnitude >= PressPoint;
            m_PressedThisFrame = m_Held && !wasHeld;
            m_ReleasedThisFrame = !m_Held && wasHeld;
            bool inProgress = m_Phase is InputActionPhase.Started or InputActionPhase.Performed;
            switch (type)
            {
                case InputActionType.Button:
                    if (m_PressedThisFrame) { Raise(InputActionPhase.Started); Raise(InputActionPhase.Performed); }
                    else if (m_ReleasedThisFrame && inProgress) Raise(InputActionPhase.Canceled);
                    break;
                case InputActionType.Value:
                    if (m_Value != Vector2.zero && !inProgress) { Raise(InputActionPhase.Started); Raise(InputActionPhase.Performed); }
                    else if (m_Value != Vector2.zero && m_Value != last) Raise(InputActionPhase.Performed);
                    else if (m_Value == Vector2.zero && inProgress) Raise(InputActionPhase.Canceled);
                    break;
            }
        }

        // The most actuated binding wins, as Unity resolves several bound controls.
        private (Vector2 value, bool vector) ReadBindings()
        {
            (Vector2 value, bool vector) best = (Vector2.zero, false);
            foreach (Binding binding in m_Bindings)
            {
                (Vector2 value, bool vector) read = Read(binding);
                if (read.value.sqrMagnitude > best.value.sqrMagnitude) best = read;
            }
            return best;
        }

        private static (Vector2, bool) Read(Binding binding)
        {
            if (binding.Parts is null)
                return InputFeed.Resolve(binding.Path) is { } control ? (control.Value, control.IsVector) : (Vector2.zero, false);
            // Only 2DVector composites are read here; any other composite, such as 1DAxis, gives
            // zero, while Unity evaluates it.
            if (!binding.Path.StartsWith("2DVector", StringComparison.OrdinalIgnoreCase)) return (Vector2.zero, false);
            float Part(string part) => binding.Parts.Where(p => p.part.Equals(part, StringComparison.OrdinalIgnoreCase))
                .Select(p => InputFeed.Resolve(p.path)?.Value.magnitude ?? 0f).DefaultIfEmpty(0f).Max();
            var value = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
            return (value == Vector2.zero ? Vector2.zero : value.normalized, true);
        }

        private void Raise(InputActionPhase phase)
        {
            if (!enabled) return;
            m_Phase = phase;
            var context = new CallbackContext(this, phase == InputActionPhase.Canceled ? Vector2.zero : m_Value, m_Vector);
            Action<CallbackContext> handlers = phase switch
            {
                InputActionPhase.Started => started,
                InputActionPhase.Performed => performed,
                _ => canceled,
            };
            if (handlers is not null)
                foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
                {
                    try { handler(context); }
                    catch (Exception exception) { Debug.LogException(exception); }
                }
            if (phase == InputActionPhase.Canceled && enabled) m_Phase = InputActionPhase.Waiting;
        }

        private static TValue Convert<TValue>(Vector2 value, bool vector, InputAction action) where TValue : struct
        {
            if (value == Vector2.zero) return default;
            if (typeof(TValue) == typeof(Vector2) && vector) return (TValue)(object)value;
            if (typeof(TValue) == typeof(float) && !vector) return (TValue)(object)value.x;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{action.name}', whose control gives {(vector ? "Vector2" : "float")}");
        }

        /// <summary>
        /// This context has only action and ReadValue; Unity's context also gives phase, control,
        /// time and flags such as performed.
        /// </summary>
        public readonly struct CallbackContext
        {
            private readonly Vector2 m_Value;
            private readonly bool m_Vector;

            internal CallbackContext(InputAction action, Vector2 value, bool vector) =>
                (this.action, m_Value, m_Vector) = (action, value, vector);

            public InputAction action { get; }

            public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_Vector, action);
        }
    }

    public sealed class InputActionMap
    {
        internal readonly List<InputAction> m_Actions = new();

        internal InputActionMap(string name) => this.name = name;

        public string name { get; }
        public bool enabled => m_Actions.Any(a => a.enabled);

        public void Enable() { foreach (InputAction action in m_Actions) action.Enable(); }
        public void Disable() { foreach (InputAction action in m_Actions) action.Disable(); }

        /// <summary>
        /// Matches names only, ignoring case; unlike Unity, an action's id is not matched.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            m_Actions.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'", nameof(actionNameOrId)) : null);
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        private readonly List<InputActionMap> m_Maps = new();

        // Reads what a generated class holds: maps with actions {name, type} and bindings {name, path, action, isComposite, isPartOfComposite}; the rest is ignored.
        public static InputActionAsset FromJson(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var asset = CreateInstance<InputActionAsset>();
            asset.name = Text(document.RootElement, "name") ?? "";
            foreach (JsonElement mapJson in Items(document.RootElement, "maps"))
            {
                var map = new InputActionMap(Text(mapJson, "name"));
                asset.m_Maps.Add(map);
                foreach (JsonElement actionJson in Items(mapJson, "actions"))
                    map.m_Actions.Add(new InputAction(Text(actionJson, "name"),
                        Enum.TryParse(Text(actionJson, "type"), true, out InputActionType type) ? type : InputActionType.Value));
                InputAction.Binding composite = null;
                foreach (JsonElement bindingJson in Items(mapJson, "bindings"))
                {
                    string path = Text(bindingJson, "path") ?? "";
                    if (Flag(bindingJson, "isPartOfComposite"))
                    {
                        composite?.Parts.Add((Text(bindingJson, "name") ?? "", path));
                        continue;
                    }
                    var binding = new InputAction.Binding { Path = path, Parts = Flag(bindingJson, "isComposite") ? new() : null };
                    composite = binding.Parts is null ? null : binding;
                    map.FindAction(Text(bindingJson, "action") ?? "")?.m_Bindings.Add(binding);
                }
            }
            return asset;
        }

        private static string Text(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        private static bool Flag(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.True;

        private static IEnumerable<JsonElement> Items(JsonElement element, string property) =>
            element.TryGetProperty(property, out JsonElement value) && value.ValueKind == JsonValueKind.Array ? value.EnumerateArray() : Enumerable.Empty<JsonElement>();

        /// <summary>
        /// Matches names only here; Unity also finds a map by its id.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false) =>
            m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase))
            ?? (throwIfNotFound ? throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'", nameof(nameOrId)) : null);

        // "Action" searches every map; "Map/Action" only that map.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction found = slash >= 0
                ? FindActionMap(actionNameOrId[..slash])?.FindAction(actionNameOrId[(slash + 1)..])
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a is not null);
            return found ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'", nameof(actionNameOrId)) : null);
        }

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{name}'");

        public void Enable() { foreach (InputActionMap map in m_Maps) map.Enable(); }
        public void Disable() { foreach (InputActionMap map in m_Maps) map.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => m_Maps.SelectMany(m => m.m_Actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Enables its asset's actions while it is enabled.
    public class PlayerInput : MonoBehaviour
    {
        /// <summary>
        /// Unity's PlayerInput enables only the default map when one is set, and sends messages or
        /// events to the player; this stub does neither and enables every map.
        /// </summary>
        private InputActionAsset m_Actions;

        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (ReferenceEquals(m_Actions, value)) return;
                if (isActiveAndEnabled) m_Actions?.Disable();
                m_Actions = value;
                if (isActiveAndEnabled) m_Actions?.Enable();
            }
        }

        private void OnEnable() => m_Actions?.Enable();
        private void OnDisable() => m_Actions?.Disable();
    }
}
