// Stand-in for Unity's Time, Debug, PlayerPrefs, Application, Screen, Cursor, QualitySettings, Resources, the old Input
// class and the scene manager. PlayerPrefs and persistentDataPath live in one folder, set by STANDIN_DATA_DIR.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static float scaledTime, unscaled, dt, udt;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333f;
        public static int frameCount;
        public static float time => inFixedStep ? fixedTime : scaledTime;
        public static float fixedTime { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : dt;
        public static float unscaledTime => unscaled;
        public static float unscaledDeltaTime => udt;
        public static float realtimeSinceStartup => unscaled;
        public static float timeSinceLevelLoad => scaledTime - levelLoadTime;
        public static float smoothDeltaTime => dt;
        internal static float levelLoadTime;

        internal static void ResetClock()
        {
            scaledTime = unscaled = dt = udt = fixedTime = levelLoadTime = 0; frameCount = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f; inFixedStep = false;
        }
        internal static void BeginFrame(float frameDt)
        {
            udt = frameDt; unscaled += frameDt;
            dt = Math.Min(frameDt, maximumDeltaTime) * timeScale;
            scaledTime += dt;
        }
        internal static void FixedStepDone() => fixedTime += fixedDeltaTime;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged, for the tests; the console gets them too.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool isDebugBuild => true;
        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            Lines.Add(line);
            if (Lines.Count > 20000) Lines.RemoveRange(0, 10000);
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception ex) => Write("Exception: ", ex);
        public static void LogException(Exception ex, Object context) => Write("Exception: ", ex);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c) { }
        public static void Assert(bool condition) { if (!condition) Write("Assert: ", "Assertion failed"); }
        public static void Break() { }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        internal static void Load()
        {
            values.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), v = Unescape(parts[2]);
                values[key] = parts[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                            : parts[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var sb = new StringBuilder();
            foreach (var kv in values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string v = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length) { char c = s[++i]; sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c); }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static void SetFloat(string key, float value) { values[key] = value; Save(); }
        public static void SetString(string key, string value) { values[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor, Switch, PS4, XboxOne }
    public enum SystemLanguage { English, Portuguese, Spanish, German, ChineseSimplified, Japanese, ChineseTraditional, Korean, Unknown }

    public static class Application
    {
        static string dataFolder;
        internal static bool quitRequested;
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static string version = "1.0";
        public static string productName = "Game";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>Set when Application.Quit was called; the start program ends then.</summary>
        public static bool HasQuit => quitRequested;
        public static event Action quitting;

        internal static void SetDataFolder(string folder) { dataFolder = folder; Directory.CreateDirectory(folder); }
        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null)
                    SetDataFolder(Environment.GetEnvironmentVariable("STANDIN_DATA_DIR") is string env && env != ""
                        ? env : Path.Combine(Path.GetTempPath(), "standin-data"));
                return dataFolder;
            }
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        [Obsolete] public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public RefreshRate refreshRateRatio;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }
    public struct RefreshRate { public uint numerator, denominator; public double value => denominator == 0 ? 0 : (double)numerator / denominator; }

    public static class Screen
    {
        static readonly Resolution[] list =
        {
            Make(1280, 720), Make(1600, 900), Make(1920, 1080), Make(2560, 1440),
        };
        static Resolution Make(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        static Resolution current = list[2];
        public static Resolution[] resolutions => (Resolution[])list.Clone();
        public static Resolution currentResolution => current;
        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen = true;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static float dpi => 96f;
        internal static void ResetState() { current = list[2]; fullScreen = true; fullScreenMode = FullScreenMode.FullScreenWindow; }
        public static void SetResolution(int w, int h, bool full) { current = Make(w, h); fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { current = Make(w, h); fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate rate) => SetResolution(w, h, mode);
    }

    public class Display
    {
        public static Display[] displays = { new Display(), new Display() };
        public static Display main => displays[0];
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public bool active = true;
        public void Activate() { active = true; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }
    public enum CursorMode { Auto, ForceSoftware }

    public static class QualitySettings { public static int vSyncCount = 1; public static int antiAliasing; }
    public static class SystemInfo { public static bool supportsImageEffects => true; public static string deviceUniqueIdentifier => "standin-device"; }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text => content;
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
    }

    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static string FindFile(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
        }
        static Object LoadFile(string file, Type type)
        {
            Object o;
            if (type == typeof(TextAsset) || type == typeof(Object)) o = new TextAsset(File.ReadAllText(file));
            else if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            else return null;
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) { var f = FindFile(path); return f == null ? null : LoadFile(f, type); }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }
        public static void UnloadUnusedAssets() { }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, BackQuote, Mouse0, Mouse1, Mouse2,
        JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton7, KeypadEnter, Delete, Insert, Home, End, PageUp, PageDown
    }

    /// <summary>The old input class. A test or the start presses keys for the next frame with Press.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>();
        static bool queuedAny;
        static Input()
        {
            Engine.BeforeFrame += () => { down.Clear(); foreach (var k in queued) { down.Add(k); } anyKeyDown = queuedAny || queued.Count > 0; queued.Clear(); queuedAny = false; };
            Engine.OnReset += () => { down.Clear(); held.Clear(); queued.Clear(); anyKeyDown = false; queuedAny = false; };
        }
        /// <summary>Presses a key during the next frame (KeyCode.None: any key, as a controller button would).</summary>
        public static void Press(KeyCode key = KeyCode.None) { if (key == KeyCode.None) queuedAny = true; else queued.Add(key); }
        public static void Hold(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }
        public static bool anyKeyDown { get; private set; }
        public static bool anyKey => anyKeyDown || held.Count > 0;
        public static Vector3 mousePosition;
        public static string inputString = "";
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static float GetAxis(string axis) => 0f;
        public static float GetAxisRaw(string axis) => 0f;
        public static bool GetButtonDown(string button) => false;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public int buildIndex => SceneManager.BuildIndexOf(name);
        public bool isLoaded => handle != 0 && handle == SceneManager.GetActiveScene().handle;
        public bool IsValid() => handle != 0;
        public string path => "Assets/Scenes/" + name + ".unity";
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Engine.Roots().Where(g => g.scene.handle == self.handle).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static Scene active;
        static int nextHandle = 1;
        internal static Scene dontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad" };
        /// <summary>The scenes in build order, for buildIndex and LoadScene(int); a test or the start may fill it.</summary>
        public static readonly List<string> buildScenes = new List<string>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => buildScenes.Count;

        internal static int BuildIndexOf(string name) => buildScenes.IndexOf(name);
        internal static void ResetScenes(string first)
        {
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            active = new Scene { handle = nextHandle++, name = first };
        }
        public static Scene GetActiveScene() => active;
        public static Scene GetSceneAt(int i) => active;
        public static bool SetActiveScene(Scene s) => true;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.pendingScene = sceneName; pendingOps.Clear(); }
        public static void LoadScene(int index) => LoadScene(buildScenes[index]);
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int index) => LoadSceneAsync(buildScenes[index]);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName, mode);
            pendingOps.Add(op);
            return op;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { var op = new AsyncOperation(); op.Complete(); return op; }

        internal static void Activate(string name)
        {
            var old = active;
            active = new Scene { handle = nextHandle++, name = name };
            Time.levelLoadTime = Time.time;
            sceneUnloaded?.Invoke(old);
            activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            foreach (var op in pendingOps.ToList()) op.Complete();
            pendingOps.Clear();
        }
    }
}
