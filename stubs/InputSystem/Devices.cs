// Stand-in for the Input System's devices and controls (InputSystem, InputDevice, Keyboard, Mouse, Gamepad, button and
// stick controls), InputState / MouseState (LowLevel) and InputUser (Users). Devices hold values that a test or the start
// sets; presses latch at the start of a frame and "this frame" flags clear at its end. No OS input is read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>Per-frame bookkeeping shared by devices and actions, hooked to the stand-in engine's frame events.</summary>
    internal static class InputRuntime
    {
        internal const float PressPoint = 0.5f;
        /// <summary>Input time in seconds (unscaled frame time summed as a double, for interaction durations).</summary>
        internal static double time;
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        static bool hooked;

        internal static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            Engine.BeforeFrame += BeforeFrame;
            Engine.AfterFrame += AfterFrame;
            Engine.OnReset += Reset;
            AddDefaultDevices();
        }

        static void AddDefaultDevices()
        {
            InputSystem.AddDevice(new Keyboard { name = "Keyboard" });
            InputSystem.AddDevice(new Mouse { name = "Mouse" });
            InputSystem.AddDevice(new Gamepad { name = "Gamepad" });
        }

        static void BeforeFrame()
        {
            time += Time.unscaledDeltaTime;
            foreach (var d in devices.ToList()) foreach (var c in d.controls) c.Latch();
            foreach (var a in enabledActions.ToList()) if (a.enabled) a.Latch();
            InputSystem.RaiseAfterUpdate();
        }

        static void AfterFrame()
        {
            foreach (var d in devices.ToList()) foreach (var c in d.controls) c.ClearFrame();
            foreach (var a in enabledActions.ToList()) a.ClearFrame();
        }

        /// <summary>Engine.Reset: fresh Keyboard, Mouse and Gamepad; actions disabled and cleared; onAfterUpdate emptied.</summary>
        static void Reset()
        {
            foreach (var a in enabledActions.ToList()) a.ResetState();
            enabledActions.Clear();
            foreach (var d in devices) d.added = false;
            devices.Clear();
            Keyboard.s_Current = null; Mouse.s_Current = null; Gamepad.s_Current = null;
            InputSystem.ClearAfterUpdate();
            time = 0;
            AddDefaultDevices();
        }

        /// <summary>Calls each handler of a delegate; an exception is logged and the others still run, as in Unity.</summary>
        internal static void InvokeAll(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
            {
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }
    }

    public static class InputSystem
    {
        static event Action afterUpdate;

        /// <summary>Raised at the start of every frame after devices and actions have latched their input.</summary>
        public static event Action onAfterUpdate { add { InputRuntime.Ensure(); afterUpdate += value; } remove { afterUpdate -= value; } }
        internal static void RaiseAfterUpdate() => InputRuntime.InvokeAll(afterUpdate);
        internal static void ClearAfterUpdate() => afterUpdate = null;

        /// <summary>The devices now added (Keyboard, Mouse and Gamepad after each Engine.Reset, plus any added since).</summary>
        public static IReadOnlyList<InputDevice> devices { get { InputRuntime.Ensure(); return InputRuntime.devices; } }

        /// <summary>Creates and adds a device by layout name: a name containing Mouse, Keyboard or Gamepad (e.g. "VirtualMouse").</summary>
        public static InputDevice AddDevice(string layout, string name = null, string variants = null)
        {
            InputDevice device;
            string l = layout ?? "";
            if (l.IndexOf("Mouse", StringComparison.OrdinalIgnoreCase) >= 0) device = new Mouse();
            else if (l.IndexOf("Keyboard", StringComparison.OrdinalIgnoreCase) >= 0) device = new Keyboard();
            else if (l.IndexOf("Gamepad", StringComparison.OrdinalIgnoreCase) >= 0) device = new Gamepad();
            else throw new ArgumentException("Cannot find layout '" + layout + "'", nameof(layout));
            device.name = name ?? layout;
            AddDevice(device);
            return device;
        }

        /// <summary>Adds a device; it becomes its type's current device when there is none.</summary>
        public static void AddDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            InputRuntime.Ensure();
            if (device.added) return;
            device.added = true;
            InputRuntime.devices.Add(device);
            if (device.IsNoCurrent()) device.MakeCurrent();
        }

        /// <summary>Removes a device; if it was current, the last added device of its type (or none) becomes current.</summary>
        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !device.added) return;
            device.added = false;
            InputRuntime.devices.Remove(device);
            device.OnRemoved();
        }
    }

    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal virtual void Latch() { }
        internal virtual void ClearFrame() { }
        public override string ToString() => (device != null && device != this ? device.name + "/" : "") + name;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        internal abstract void Write(TValue value);
    }

    /// <summary>A button: pressed at 0.5 or more. Tests press it with Press() (next frame only) or Hold(bool).</summary>
    public class ButtonControl : InputControl<float>
    {
        float value, target;
        bool queued, pressedNow, releasedNow;

        public bool isPressed => value >= InputRuntime.PressPoint;
        public bool wasPressedThisFrame => pressedNow;
        public bool IsPressed() => isPressed;
        public override float ReadValue() => value;

        /// <summary>Test: the button is down during the next frame only (wasPressedThisFrame that frame, released the one after).</summary>
        public void Press() => queued = true;
        /// <summary>Test: the button is held from the next frame until Hold(false).</summary>
        public void Hold(bool held) => target = held ? 1f : 0f;

        internal override void Write(float v) { target = v; Apply(v, false); }
        internal override void Latch() { bool forced = queued; queued = false; Apply(forced ? 1f : target, forced); }
        internal override void ClearFrame() { pressedNow = releasedNow = false; }
        void Apply(float next, bool forced)
        {
            bool was = isPressed;
            value = next;
            if (isPressed && (!was || forced)) pressedNow = true;
            if (was && !isPressed) releasedNow = true;
        }
    }

    public class AnyKeyControl : ButtonControl { }

    /// <summary>A two-axis control (position, delta, stick). Tests set it with SetValue; the value is kept until changed.</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        Vector2 value;
        public override Vector2 ReadValue() => value;
        /// <summary>Test: sets the value now; it is kept until changed.</summary>
        public void SetValue(Vector2 v) => value = v;
        internal override void Write(Vector2 v) => value = v;
    }

    public class StickControl : Vector2Control { }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        public InputDevice() { device = this; }
        public new string name { get => base.name; set => base.name = value; }
        public bool added { get; internal set; }
        /// <summary>Makes this the current device of its type (Mouse.current and so on).</summary>
        public virtual void MakeCurrent() { }
        internal virtual bool IsNoCurrent() => false;
        internal virtual void OnRemoved() { }
        protected T Control<T>(string controlName) where T : InputControl, new()
        {
            var c = new T { name = controlName, device = this };
            controls.Add(c);
            return c;
        }
        internal static T LastAdded<T>() where T : InputDevice => InputRuntime.devices.OfType<T>().LastOrDefault();
    }

    public class Keyboard : InputDevice
    {
        internal static Keyboard s_Current;
        /// <summary>The keyboard: one is added by default (after each Engine.Reset).</summary>
        public static Keyboard current { get { InputRuntime.Ensure(); return s_Current; } }
        public AnyKeyControl anyKey { get; }
        public Keyboard() { anyKey = Control<AnyKeyControl>("anyKey"); }
        public override void MakeCurrent() => s_Current = this;
        internal override bool IsNoCurrent() => s_Current == null;
        internal override void OnRemoved() { if (s_Current == this) s_Current = LastAdded<Keyboard>(); }
    }

    public class Mouse : InputDevice
    {
        internal static Mouse s_Current;
        /// <summary>The mouse: one is added by default (after each Engine.Reset). A virtual mouse added later does not replace it.</summary>
        public static Mouse current { get { InputRuntime.Ensure(); return s_Current; } }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Mouse()
        {
            position = Control<Vector2Control>("position");
            delta = Control<Vector2Control>("delta");
            leftButton = Control<ButtonControl>("leftButton");
            rightButton = Control<ButtonControl>("rightButton");
            middleButton = Control<ButtonControl>("middleButton");
        }
        /// <summary>Moves the pointer: position reads the new place at once.</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.Write(position);
        /// <summary>Copies position, delta and buttons into a MouseState.</summary>
        public void CopyState(out LowLevel.MouseState state)
        {
            state = new LowLevel.MouseState { position = position.ReadValue(), delta = delta.ReadValue() };
            state.WithButton(LowLevel.MouseButton.Left, leftButton.isPressed);
            state.WithButton(LowLevel.MouseButton.Right, rightButton.isPressed);
            state.WithButton(LowLevel.MouseButton.Middle, middleButton.isPressed);
        }
        internal void ApplyState(LowLevel.MouseState state)
        {
            position.Write(state.position);
            delta.Write(state.delta);
            leftButton.Write(state.IsDown(LowLevel.MouseButton.Left) ? 1f : 0f);
            rightButton.Write(state.IsDown(LowLevel.MouseButton.Right) ? 1f : 0f);
            middleButton.Write(state.IsDown(LowLevel.MouseButton.Middle) ? 1f : 0f);
        }
        public override void MakeCurrent() => s_Current = this;
        internal override bool IsNoCurrent() => s_Current == null;
        internal override void OnRemoved() { if (s_Current == this) s_Current = LastAdded<Mouse>(); }
    }

    public class Gamepad : InputDevice
    {
        internal static Gamepad s_Current;
        /// <summary>The gamepad: one is added by default (after each Engine.Reset); InputSystem.RemoveDevice(Gamepad.current) unplugs it.</summary>
        public static Gamepad current { get { InputRuntime.Ensure(); return s_Current; } }
        public StickControl leftStick { get; }
        public ButtonControl buttonSouth { get; }
        public Gamepad()
        {
            leftStick = Control<StickControl>("leftStick");
            buttonSouth = Control<ButtonControl>("buttonSouth");
        }
        public override void MakeCurrent() => s_Current = this;
        internal override bool IsNoCurrent() => s_Current == null;
        internal override void OnRemoved() { if (s_Current == this) s_Current = LastAdded<Gamepad>(); }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton { Left, Right, Middle }

    /// <summary>A mouse's state as a value: position, delta and a bit per button.</summary>
    public struct MouseState
    {
        public Vector2 position;
        public Vector2 delta;
        public ushort buttons;
        public MouseState WithButton(MouseButton button, bool state = true)
        {
            int bit = 1 << (int)button;
            buttons = (ushort)(state ? buttons | bit : buttons & ~bit);
            return this;
        }
        internal bool IsDown(MouseButton button) => (buttons & (1 << (int)button)) != 0;
    }

    public static class InputState
    {
        /// <summary>Sets a control's value now (a button that goes down counts as pressed this frame).</summary>
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct => control.Write(value);
        /// <summary>Sets a mouse's whole state now.</summary>
        public static void Change(InputDevice device, MouseState state)
        {
            if (device is Mouse mouse) mouse.ApplyState(state);
            else throw new ArgumentException("MouseState needs a Mouse", nameof(device));
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    /// <summary>A player's user (devices are not routed per user here).</summary>
    public struct InputUser
    {
        static int nextId = 1;
        internal int id;
        public bool valid => id != 0;
        internal static InputUser Create() => new InputUser { id = nextId++ };

        /// <summary>Pairs a device with the user (a new user when none is given) and returns the user.</summary>
        public static InputUser PerformPairingWithDevice(InputDevice device, InputUser user = default) => user.valid ? user : Create();
    }
}

namespace UnityEngine.InputSystem.HID
{
    /// <summary>Only here so that the namespace RebindSaveLoad names exists; no HID devices are made.</summary>
    public class HID : InputDevice { }
}

namespace UnityEngine.InputSystem.Layouts
{
    /// <summary>Only here so that the namespace RebindSaveLoad names exists; layouts are chosen by name in InputSystem.AddDevice.</summary>
    public class InputControlLayout { }
}
