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
        /// <summary>
        /// Unity's realtimeSinceStartup reads a real clock and moves even within a frame. Here it
        /// equals unscaledTime and changes only when BeginFrame adds a frame's time.
        /// </summary>
        public static float realtimeSinceStartup => unscaled;

        internal static void ResetClock()
        {
            scaledTime = unscaled = dt = udt = fixedTime = 0; frameCount = 0;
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

    public static class Debug
    {
        /// <summary>Every line logged, for the tests; the console gets them too.</summary>
        public static readonly List<string> Lines = new List<string>();
        static void Write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            Lines.Add(line);
            if (Lines.Count > 20000) Lines.RemoveRange(0, 10000);
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception ex) => Write("Exception: ", ex);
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
        /// <summary>
        /// Each Set, DeleteKey and DeleteAll writes the file at once here, whereas Unity keeps
        /// changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static void SetFloat(string key, float value) { values[key] = value; Save(); }
        public static void SetString(string key, string value) { values[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    public enum RuntimePlatform { OSXPlayer, LinuxPlayer }

    public static class Application
    {
        static string dataFolder;
        internal static bool quitRequested;
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always LinuxPlayer here, whatever the machine; Unity reports the platform actually
        /// running.
        /// </summary>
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
        /// <summary>
        /// Unlike a Unity player, which closes, Quit here only sets HasQuit, sends
        /// OnApplicationQuit, raises quitting and saves PlayerPrefs. Later calls do nothing.
        /// </summary>
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Opens nothing: the address is only logged, where Unity hands it to the system.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        [Obsolete] public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public RefreshRate refreshRateRatio;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }
    public struct RefreshRate { public uint numerator, denominator; }

    public static class Screen
    {
        /// <summary>
        /// A fixed list of four 60 Hz modes replaces the monitor's real ones. SetResolution also
        /// replaces currentResolution, which Unity keeps at the desktop resolution when windowed.
        /// </summary>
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
        internal static void ResetState() { current = list[2]; fullScreen = true; fullScreenMode = FullScreenMode.FullScreenWindow; }
        public static void SetResolution(int w, int h, bool full) { current = Make(w, h); fullScreen = full; }
    }

    public class Display
    {
        /// <summary>
        /// Always two displays here, both active; Unity lists the connected displays, and only the
        /// first is active until activated.
        /// </summary>
        public static Display[] displays = { new Display(), new Display() };
        public bool active = true;
    }

    public enum CursorLockMode { None, Confined }
    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class QualitySettings { public static int vSyncCount = 1; }
    public static class SystemInfo { public static bool supportsImageEffects => true; }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text; }
        public string text => content;
    }

    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        /// <summary>
        /// Loads from a Resources folder beside the assembly, where Unity loads built assets.
        /// TextAsset or Object gets the file's text, any other type with a parameterless
        /// constructor gets an empty new instance, and anything else gives null.
        /// </summary>
        static Object LoadFile(string file, Type type)
        {
            Object o;
            if (type == typeof(TextAsset) || type == typeof(Object)) o = new TextAsset(File.ReadAllText(file));
            else if (typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(type);
            else return null;
            o.name = Path.GetFileNameWithoutExtension(file);
            return o;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f).Select(f => LoadFile(f, typeof(T))).OfType<T>().ToArray();
        }
    }

    public enum KeyCode { None, Alpha1, Alpha2, Alpha3, I, O }

    /// <summary>The old input class. A test or the start presses keys for the next frame with Press.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>();
        static bool queuedAny;
        static Input()
        {
            Engine.BeforeFrame += () => { down.Clear(); foreach (var k in queued) { down.Add(k); } anyKeyDown = queuedAny || queued.Count > 0; queued.Clear(); queuedAny = false; };
            Engine.OnReset += () => { down.Clear(); queued.Clear(); anyKeyDown = false; queuedAny = false; };
        }
        /// <summary>Presses a key during the next frame (KeyCode.None: any key, as a controller button would).</summary>
        public static void Press(KeyCode key = KeyCode.None) { if (key == KeyCode.None) queuedAny = true; else queued.Add(key); }
        public static bool anyKeyDown { get; private set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static Scene active;
        static int nextHandle = 1;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void ResetScenes(string first)
        {
            sceneLoaded = null;
            active = new Scene { handle = nextHandle++, name = first };
        }
        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.pendingScene = sceneName; pendingOps.Clear(); }
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName, mode);
            pendingOps.Add(op);
            return op;
        }

        internal static void Activate(string name)
        {
            active = new Scene { handle = nextHandle++, name = name };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            foreach (var op in pendingOps.ToList()) op.Complete();
            pendingOps.Clear();
        }
    }
}
