// Stand-in for Unity's player loop: the one place that runs frames. Engine.Frame/Frames step the live objects through
// Start, FixedUpdate, physics, Update, Invoke, coroutines, LateUpdate, end of frame, destroys and scene loads.
// Engine.Reset empties the scene for a new start or test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class Invocation { public MonoBehaviour target; public string method; public float at; public float repeat; }
        sealed class PendingDestroy { public Object obj; public float at; }

        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float fixedAccumulator;
        internal static string pendingScene;

        /// <summary>Raised at the start of each frame, before any script runs (input devices latch their state here).</summary>
        public static event Action BeforeFrame;
        /// <summary>Raised at the very end of each frame (input devices clear "this frame" presses here).</summary>
        public static event Action AfterFrame;
        /// <summary>Raised by Reset, for stand-ins that keep static state of their own.</summary>
        public static event Action OnReset;

        /// <summary>Empties the scene (no messages), resets time, and reads PlayerPrefs from the data folder.</summary>
        public static void Reset(string dataFolder = null, string sceneName = "Start")
        {
            foreach (var go in all.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            all.Clear(); running.Clear(); destroys.Clear();
            pendingScene = null; fixedAccumulator = 0;
            Time.ResetClock();
            Application.quitRequested = false;
            Application.targetFrameRate = -1;
            Screen.ResetState();
            QualitySettings.vSyncCount = 1;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            if (dataFolder != null) Application.SetDataFolder(dataFolder);
            PlayerPrefs.Load();
            SceneManager.ResetScenes(sceneName);
            OnReset?.Invoke();
        }

        public static void Frames(int count, float dt = 1f / 60f) { for (int i = 0; i < count; i++) Frame(dt); }
        /// <summary>Runs frames until the condition holds or maxFrames pass; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(dt); }
            return condition();
        }
        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Seconds(float seconds, float dt = 1f / 60f) => Frames(Mathf.CeilToInt(seconds / dt), dt);

        public static void Frame(float dt = 1f / 60f)
        {
            if (pendingScene != null) DoLoadScene();
            Time.BeginFrame(dt);
            BeforeFrame?.Invoke();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            int steps = 0;
            // Here at most ten fixed steps run per frame, and time beyond that stays in the
            // accumulator to be worked off in later frames. Unity instead limits the catch-up by
            // capping the frame's deltaTime at Time.maximumDeltaTime. With the default 1/60 frames
            // and a 0.02 fixed step, this gives no step in some frames and one in others.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && steps++ < 10)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                CallAll("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
                RunCoroutines(Phase.Fixed);
                RunStarts();
            }
            RunStarts();
            CallAll("Update");
            RunInvokes();
            RunCoroutines(Phase.Update);
            CallAll("LateUpdate");
            RunCoroutines(Phase.EndOfFrame);
            RunDestroys();
            if (pendingScene != null) DoLoadScene();
            AfterFrame?.Invoke();
            Time.frameCount++;
        }

        /// <summary>A prefab: an object outside every scene, whose components wake only in its copies (Instantiate).
        /// Children made with NewPrefab too and parented to it belong to it.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, false);

        // ---- objects ----
        internal static IEnumerable<GameObject> LiveObjects() => all.Where(g => !g.destroyed).ToList();
        internal static IEnumerable<GameObject> Roots() => all.Where(g => !g.destroyed && g.transform.parent == null).ToList();
        internal static IEnumerable<Object> AllObjectsOfType(Type t, bool includeInactive)
        {
            foreach (var go in all.ToList())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (t.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void Register(GameObject go, bool activate)
        {
            RegisterTree(go);
            if (activate && go.activeInHierarchy) Activate(go);
        }
        static void RegisterTree(GameObject go)
        {
            if (!go.registered) { go.registered = true; go.sceneOf = SceneManager.GetActiveScene(); all.Add(go); }
            foreach (var child in go.transform.children.ToList()) RegisterTree(child.gameObject);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.registered && c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (!go.registered) return;
            if (nowActive) Activate(go); else Deactivate(go);
        }
        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) if (!c.destroyed && c.gameObject == go) Wake(c);
            foreach (var child in go.transform.children.ToList()) if (child.gameObject.selfActive) Activate(child.gameObject);
        }
        static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Physics2D.ComponentAwake(c);
                if (c is MonoBehaviour) Send(c, "Awake", null, false);
            }
            if (c is Behaviour b && b.isActiveAndEnabled && !c.enabledHandled)
            {
                c.enabledHandled = true;
                Send(c, "OnEnable", null, false);
            }
        }
        static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) if (child.gameObject.selfActive) Deactivate(child.gameObject);
            foreach (var c in go.components.ToList()) Disable(c, true);
        }
        static void Disable(Component c, bool stopCoroutines)
        {
            if (c is Behaviour && c.enabledHandled)
            {
                c.enabledHandled = false;
                Send(c, "OnDisable", null, false);
            }
            if (stopCoroutines && c is MonoBehaviour mb) { foreach (var co in mb.coroutines.ToList()) co.Stop(); }
        }
        internal static void EnabledChanged(Behaviour b, bool now)
        {
            if (!b.gameObject.registered) return;
            if (now) Wake(b); else Disable(b, false);
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroys.Add(new PendingDestroy { obj = obj, at = Time.time + t });
        static void RunDestroys()
        {
            foreach (var d in destroys.ToList())
            {
                if (d.at > Time.time + 1e-5f) continue;
                destroys.Remove(d);
                if (Object.IsAlive(d.obj)) DestroyNow(d.obj);
            }
        }
        /// <summary>
        /// A Transform passed here destroys its whole GameObject. Unity refuses to destroy a
        /// Transform component and logs an error instead.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.SetParentRaw(null);
                go.destroyed = true;
                all.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            Disable(c, true);
            if (c.awoken && c is MonoBehaviour) Send(c, "OnDestroy", null, false);
            if (c is MonoBehaviour mb) mb.invokes.Clear();
            Physics2D.ComponentDestroyed(c);
            c.destroyed = true;
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            var key = (t, name, paramCount);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var tt = t; tt != null && m == null; tt = tt.BaseType)
                m = tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethod);
            return methods[key] = m;
        }

        /// <summary>Calls a message by name as Unity does; returns whether a receiver was found. Exceptions are logged.</summary>
        internal static bool Send(object target, string name, object arg, bool withArg)
        {
            var m = (withArg || arg != null ? FindMethod(target.GetType(), name, 1) : null) ?? FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // including Awake, and Update when reached through CallAll. Unity runs Start and
                // similar messages as coroutines, but not Awake.
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
            return true;
        }

        internal static void SendToObject(GameObject go, string name, object arg)
        {
            if (go == null || go.destroyed) return;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed && mb.isActiveAndEnabled) Send(mb, name, arg, true);
        }

        static void RunStarts()
        {
            foreach (var go in all.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && !mb.started && mb.awoken && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        Send(mb, "Start", null, false);
                    }
            }
        }

        static void CallAll(string message)
        {
            foreach (var go in all.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), message, 0) != null)
                        Send(mb, message, null, false);
            }
        }

        /// <summary>Calls a message on every active object (OnApplicationQuit, OnApplicationPause ...).</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (var go in all.ToList())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        if (c is MonoBehaviour mb && !mb.destroyed) Send(mb, message, arg, arg != null);
        }

        // ---- invoke ----
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
            => mb.invokes.Add(new Invocation { target = mb, method = method, at = Time.time + time, repeat = repeat });
        static void RunInvokes()
        {
            foreach (var go in all.ToList())
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.invokes.Count > 0)
                        foreach (var inv in mb.invokes.ToList())
                        {
                            if (inv.at > Time.time + 1e-5f || mb.destroyed || !mb.invokes.Contains(inv)) continue;
                            if (inv.repeat > 0) inv.at += inv.repeat; else mb.invokes.Remove(inv);
                            if (!mb.gameObject.activeInHierarchy && inv.repeat > 0) continue;
                            Send(mb, inv.method, null, false);
                        }
        }

        // ---- coroutines ----
        internal enum Phase { Update, Fixed, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            owner.coroutines.Add(co);
            running.Add(co);
            co.Advance();
            return co;
        }
        internal static void Finished(Coroutine co) { running.Remove(co); co.owner.coroutines.Remove(co); }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in running.ToList())
            {
                if (co.done) { running.Remove(co); continue; }
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
                if (co.Ready(phase)) co.Advance();
            }
        }

        // ---- scenes ----
        static void DoLoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in all.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToList()) DestroyNow(go);
            foreach (var d in destroys.ToList()) if (!Object.IsAlive(d.obj)) destroys.Remove(d);
            SceneManager.Activate(name);
        }
    }
}
