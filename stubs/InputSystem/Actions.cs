// Stand-in for the Input System's actions: InputAction (phases, started/performed/canceled, CallbackContext), InputBinding,
// InputActionMap, InputActionAsset (read from an .inputactions file's JSON, binding overrides as JSON), InputActionReference, and the Tap / SlowTap interactions.
// Actions are not driven by devices: a test or the start sets them (Press, Hold, SetValue); the value latches at the start
// of the next frame, events are raised then, and the "this frame" answers clear at the end of that frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine.InputSystem.Interactions;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    /// <summary>Marker for interactions; the stand-in knows TapInteraction and SlowTapInteraction.</summary>
    public interface IInputInteraction { }

    public sealed class InputAction
    {
        /// <summary>
        /// The context here carries only the interaction and the start and current times, with no
        /// ReadValue, action, control or phase, all of which the Input System's CallbackContext
        /// offers.
        /// </summary>
        public struct CallbackContext
        {
            internal IInputInteraction m_Interaction;
            internal double m_Time, m_StartTime;
            /// <summary>The interaction that drove this callback (null for the default behaviour).</summary>
            public IInputInteraction interaction => m_Interaction;
            /// <summary>Seconds since the action started.</summary>
            public double duration => m_Time - m_StartTime;
        }

        readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        public string name { get; }
        public InputActionType type { get; }
        public string interactions { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;
        public bool enabled { get; private set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // what the test set, and what the current frame sees
        Vector2 target, pressValue, value;
        bool pressQueued, pressedNow, releasedNow, performedNow;
        IInputInteraction[] parsedInteractions;
        IInputInteraction activeInteraction;
        double startTime;

        /// <summary>
        /// The constructor is internal here, so actions come only from InputActionMap.AddAction or
        /// FromJson, whereas the Input System's InputAction has a public constructor that also
        /// takes a binding, processors and an expected control type.
        /// </summary>
        internal InputAction(string name, InputActionType type, string interactions)
        {
            this.name = name ?? "";
            this.type = type;
            this.interactions = interactions ?? "";
        }

        // ---- test-facing ----
        /// <summary>Test: pressed during the next frame only (WasPressedThisFrame, and performed for a plain button, that frame).</summary>
        public void Press() => Press(new Vector2(1f, 0f));
        /// <summary>Test: the action has this value during the next frame only (e.g. one step of Navigate).</summary>
        public void Press(Vector2 value) { pressQueued = true; pressValue = value; }
        /// <summary>Test: the value from the next frame on, kept until changed (Move, Navigate ...).</summary>
        public void SetValue(Vector2 value) => target = value;

        // ---- reading ----
        /// <summary>Vector2 reads the value; float reads its first component; zero while disabled.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(value);
        public bool IsPressed() => enabled && value.magnitude >= InputRuntime.PressPoint;
        public bool WasPressedThisFrame() => enabled && pressedNow;
        public bool WasPerformedThisFrame() => enabled && performedNow;
        public bool triggered => WasPerformedThisFrame();

        /// <summary>
        /// Reading a type other than the action's own value type converts here, whereas the Input
        /// System throws InvalidOperationException on such a mismatch. For example, float takes the
        /// x component and bool compares the magnitude with the press point. Only Vector2, float,
        /// Vector3, bool and double are accepted.
        /// </summary>
        internal static TValue Convert<TValue>(Vector2 v) where TValue : struct
        {
            object o;
            if (typeof(TValue) == typeof(Vector2)) o = v;
            else if (typeof(TValue) == typeof(float)) o = v.x;
            else if (typeof(TValue) == typeof(Vector3)) o = new Vector3(v.x, v.y, 0f);
            else if (typeof(TValue) == typeof(bool)) o = v.magnitude >= InputRuntime.PressPoint;
            else if (typeof(TValue) == typeof(double)) o = (double)v.x;
            else throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from an action");
            return (TValue)o;
        }

        // ---- enable ----
        public void Enable()
        {
            if (enabled) return;
            InputRuntime.Ensure();
            enabled = true;
            phase = InputActionPhase.Waiting;
            value = Vector2.zero;
            if (!InputRuntime.enabledActions.Contains(this)) InputRuntime.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed) Raise(InputActionPhase.Canceled, activeInteraction);
            enabled = false;
            phase = InputActionPhase.Disabled;
            value = Vector2.zero;
            activeInteraction = null;
            ClearFrame();
            InputRuntime.enabledActions.Remove(this);
        }

        internal void ResetState()
        {
            enabled = false; phase = InputActionPhase.Disabled;
            target = value = pressValue = Vector2.zero; pressQueued = false; activeInteraction = null;
            ClearFrame();
        }

        internal void ClearFrame() { pressedNow = releasedNow = performedNow = false; }

        // ---- the frame's latch: new value, press flags, callbacks ----
        internal void Latch()
        {
            Vector2 old = value;
            bool forced = pressQueued;
            pressQueued = false;
            value = forced ? pressValue : target;
            bool wasDown = old.magnitude >= InputRuntime.PressPoint, isDown = value.magnitude >= InputRuntime.PressPoint;
            if (isDown && (!wasDown || forced)) pressedNow = true;
            if (wasDown && !isDown) releasedNow = true;
            double now = InputRuntime.time;

            if (type == InputActionType.Button && Interactions().Length > 0) RunInteractions(now, isDown);
            else if (type == InputActionType.Button)
            {
                if (pressedNow) { startTime = now; Raise(InputActionPhase.Started, null); Raise(InputActionPhase.Performed, null); }
                else if (releasedNow) Raise(InputActionPhase.Canceled, null);
            }
            else if (value != old || forced)
            {
                if (value.sqrMagnitude > 0f)
                {
                    if (old.sqrMagnitude == 0f || phase == InputActionPhase.Waiting) { startTime = now; Raise(InputActionPhase.Started, null); }
                    Raise(InputActionPhase.Performed, null);
                }
                else Raise(InputActionPhase.Canceled, null);
            }
        }

        // Tap: started on press, performed on a release within its duration (0.2 s), else canceled (or handed to SlowTap when
        // listed, which is then started). SlowTap: performed on a release after its duration (0.5 s), canceled on an earlier one.
        void RunInteractions(double now, bool isDown)
        {
            if (pressedNow)
            {
                startTime = now;
                activeInteraction = parsedInteractions[0];
                Raise(InputActionPhase.Started, activeInteraction);
            }
            else if (isDown && activeInteraction is TapInteraction tap && now - startTime > tap.Duration)
            {
                var slow = parsedInteractions.OfType<SlowTapInteraction>().FirstOrDefault();
                if (slow != null) { activeInteraction = slow; Raise(InputActionPhase.Started, slow); }
                else { Raise(InputActionPhase.Canceled, tap); activeInteraction = null; }
            }
            if (releasedNow && activeInteraction != null)
            {
                double held = now - startTime;
                bool done = activeInteraction is TapInteraction t ? held <= t.Duration
                          : activeInteraction is SlowTapInteraction s && held >= s.Duration;
                Raise(done ? InputActionPhase.Performed : InputActionPhase.Canceled, activeInteraction);
                phase = InputActionPhase.Waiting;
                activeInteraction = null;
            }
        }

        /// <summary>
        /// Only Tap and SlowTap are recognised: the first of each kind, gathered from the action's
        /// string and all of its bindings' strings, and of their parameters only duration. Other
        /// interactions such as Hold, Press or MultiTap, and any other parameters, are dropped
        /// without an error, whereas the Input System supports them.
        /// </summary>
        IInputInteraction[] Interactions()
        {
            if (parsedInteractions != null) return parsedInteractions;
            var list = new List<IInputInteraction>();
            var texts = new[] { interactions }.Concat(m_Bindings.Select(b => b.interactions));
            foreach (var text in texts)
                foreach (var part in (text ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var p = part.Trim();
                    int paren = p.IndexOf('(');
                    string kind = paren < 0 ? p : p.Substring(0, paren);
                    float duration = 0f;
                    if (paren >= 0)
                        foreach (var kv in p.Substring(paren + 1).TrimEnd(')').Split(','))
                        {
                            var pair = kv.Split('=');
                            if (pair.Length == 2 && pair[0].Trim() == "duration")
                                float.TryParse(pair[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out duration);
                        }
                    if (kind == "Tap" && !list.OfType<TapInteraction>().Any()) list.Add(new TapInteraction { duration = duration });
                    else if (kind == "SlowTap" && !list.OfType<SlowTapInteraction>().Any()) list.Add(new SlowTapInteraction { duration = duration });
                }
            return parsedInteractions = list.ToArray();
        }

        void Raise(InputActionPhase newPhase, IInputInteraction interaction)
        {
            phase = newPhase;
            if (newPhase == InputActionPhase.Performed) performedNow = true;
            var ctx = new CallbackContext
            {
                m_Interaction = interaction, m_Time = InputRuntime.time, m_StartTime = startTime
            };
            Delegate handlers = newPhase == InputActionPhase.Started ? started : newPhase == InputActionPhase.Performed ? (Delegate)performed : canceled;
            InputRuntime.InvokeAll(handlers, ctx);
            if (newPhase == InputActionPhase.Canceled) phase = enabled ? InputActionPhase.Waiting : InputActionPhase.Disabled;
        }

        // ---- bindings ----
        /// <summary>Adds a binding (path such as "&lt;Keyboard&gt;/space").</summary>
        public void AddBinding(string path) => AddBindingRaw(new InputBinding { path = path });

        /// <summary>Adds a composite (e.g. "2DVector"); its parts are added with With.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            AddBindingRaw(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        internal void AddBindingRaw(InputBinding b)
        {
            b.action = name;
            b.owner = this;
            b.index = m_Bindings.Count;
            m_Bindings.Add(b);
            parsedInteractions = null;
        }

        internal void SetBinding(int index, InputBinding b) { m_Bindings[index] = b; parsedInteractions = null; }

        /// <summary>Overrides the path of one binding (what a rebind does); kept until removed.</summary>
        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            var b = m_Bindings[bindingIndex];
            b.overridePath = path;
            SetBinding(bindingIndex, b);
        }

        public void RemoveAllBindingOverrides()
        {
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var b = m_Bindings[i];
                b.overridePath = null;
                SetBinding(i, b);
            }
        }

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            /// <summary>Adds a part of the composite ("up", "down", "left", "right" ...).</summary>
            public CompositeSyntax With(string name, string binding)
            {
                action.AddBindingRaw(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public Guid id { get; set; }
        internal InputAction owner;
        internal int index;

        /// <summary>The override path when one is set, else the path.</summary>
        public string effectivePath => overridePath ?? path;

        /// <summary>The bound control as shown to the player ("Space", "Q", "LMB", "A"); a composite joins its parts with "/".</summary>
        public string ToDisplayString()
        {
            if (isComposite && owner != null)
            {
                var parts = new List<string>();
                for (int i = index + 1; i < owner.bindings.Count && owner.bindings[i].isPartOfComposite; i++)
                    parts.Add(owner.bindings[i].ToDisplayString());
                return string.Join("/", parts);
            }
            return DisplayName(effectivePath);
        }

        static readonly Dictionary<string, string> shortNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB",
            ["escape"] = "Esc", ["enter"] = "Enter", ["space"] = "Space", ["backquote"] = "`",
            ["buttonSouth"] = "A", ["buttonEast"] = "B", ["buttonWest"] = "X", ["buttonNorth"] = "Y",
            ["leftShoulder"] = "LB", ["rightShoulder"] = "RB", ["leftTrigger"] = "LT", ["rightTrigger"] = "RT",
            ["leftStickPress"] = "LS", ["rightStickPress"] = "RS", ["start"] = "Start", ["select"] = "Select", ["dpad"] = "D-Pad",
        };

        internal static string DisplayName(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            string control = path.Substring(path.LastIndexOf('/') + 1);
            if (shortNames.TryGetValue(control, out var s)) return s;
            if (control.Length == 1) return control.ToUpperInvariant();
            var sb = new StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i == 0) sb.Append(char.ToUpperInvariant(c));
                else { if (char.IsUpper(c)) sb.Append(' '); sb.Append(c); }
            }
            return sb.ToString();
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;

        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in map '" + name + "'");

        /// <summary>
        /// Matches by name only, ignoring case. The Input System's FindAction also accepts an
        /// action id, which finds nothing here.
        /// </summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var a = m_Actions.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            return a;
        }

        /// <summary>Adds an action to the map (type Value by default, as in the real API).</summary>
        public InputAction AddAction(string name, InputActionType type = default, string binding = null, string interactions = null)
        {
            var action = new InputAction(name, type, interactions) { actionMap = this };
            m_Actions.Add(action);
            if (binding != null) action.AddBinding(binding);
            return action;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }
        public void RemoveAllBindingOverrides() { foreach (var a in m_Actions) a.RemoveAllBindingOverrides(); }
        public override string ToString() => name;
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        public IReadOnlyList<InputActionMap> actionMaps => m_ActionMaps;

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            m_ActionMaps.Add(map);
            return map;
        }

        /// <summary>The action of that name in any map.</summary>
        public InputAction this[string actionName] =>
            m_ActionMaps.Select(m => m.FindAction(actionName)).FirstOrDefault(x => x != null)
            ?? throw new KeyNotFoundException("Cannot find action '" + actionName + "'");

        public void Enable() { foreach (var m in m_ActionMaps) m.Enable(); }
        public void Disable() { foreach (var m in m_ActionMaps) m.Disable(); }
        public void RemoveAllBindingOverrides() { foreach (var m in m_ActionMaps) m.RemoveAllBindingOverrides(); }

        /// <summary>A new asset (all disabled until Enable) from the text of an .inputactions file: its name, and each map's
        /// actions and bindings in the file's order, with the file's binding ids.</summary>
        public static InputActionAsset FromJson(string json)
        {
            // Only names, action types, interaction strings, binding paths and binding ids are
            // read. Control schemes, processors, binding groups and action ids in the file are
            // skipped, unlike the Input System's FromJson. A missing isComposite or
            // isPartOfComposite property throws here.
            using var doc = JsonDocument.Parse(json);
            var asset = CreateInstance<InputActionAsset>();
            asset.name = Text(doc.RootElement, "name");
            foreach (var m in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = asset.AddActionMap(Text(m, "name"));
                foreach (var a in m.GetProperty("actions").EnumerateArray())
                    map.AddAction(Text(a, "name"), Enum.Parse<InputActionType>(Text(a, "type")), interactions: Text(a, "interactions"));
                foreach (var b in m.GetProperty("bindings").EnumerateArray())
                    map.FindAction(Text(b, "action"), true).AddBindingRaw(new InputBinding
                    {
                        name = Text(b, "name"), id = Guid.Parse(Text(b, "id")), path = Text(b, "path"), interactions = Text(b, "interactions"),
                        isComposite = b.GetProperty("isComposite").GetBoolean(),
                        isPartOfComposite = b.GetProperty("isPartOfComposite").GetBoolean()
                    });
            }
            return asset;
        }

        static string Text(JsonElement e, string property) => e.GetProperty(property).GetString();

        IEnumerable<InputAction> AllActions() => m_ActionMaps.SelectMany(m => m.actions);

        /// <summary>The overridden bindings as {"bindings":[{"action","id","path","interactions","processors"}]}.</summary>
        public string SaveBindingOverridesAsJson()
        {
            var list = new List<object>();
            foreach (var a in AllActions())
                foreach (var b in a.bindings)
                    if (b.overridePath != null)
                        list.Add(new { action = a.actionMap.name + "/" + a.name, id = b.id.ToString(), path = b.overridePath, interactions = "", processors = "" });
            return JsonSerializer.Serialize(new { bindings = list }, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        /// <summary>Applies overrides written by SaveBindingOverridesAsJson, matched by binding id (others first removed unless told not to).</summary>
        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting) RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            using var doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bindings", out var entries)) return;
            foreach (var e in entries.EnumerateArray())
            {
                if (!e.TryGetProperty("id", out var idText) || !Guid.TryParse(idText.GetString(), out var id)) continue;
                foreach (var a in AllActions())
                    for (int i = 0; i < a.bindings.Count; i++)
                    {
                        if (a.bindings[i].id != id) continue;
                        var b = a.bindings[i];
                        if (e.TryGetProperty("path", out var p) && !string.IsNullOrEmpty(p.GetString())) b.overridePath = p.GetString();
                        a.SetBinding(i, b);
                    }
            }
        }
    }

    /// <summary>A reference to one action, as a scene field holds it.</summary>
    public class InputActionReference : ScriptableObject
    {
        [SerializeField] InputAction m_Action;
        public InputAction action => m_Action;
        public static InputActionReference Create(InputAction action)
        {
            var r = CreateInstance<InputActionReference>();
            r.m_Action = action;
            r.name = action?.name ?? "";
            return r;
        }
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>Performed when the control is released within duration seconds (0 means the default 0.2).</summary>
    public class TapInteraction : IInputInteraction
    {
        public float duration;
        internal double Duration => duration > 0 ? duration : 0.2;
    }

    /// <summary>Performed when the control is released after at least duration seconds (0 means the default 0.5).</summary>
    public class SlowTapInteraction : IInputInteraction
    {
        public float duration;
        internal double Duration => duration > 0 ? duration : 0.5;
    }
}
