// Stand-in for the engine's global services (UnityEngine): time, input set by the host, level
// loading, screen, player prefs kept in a file, resources read from the game's Resources folder,
// layer names, logging and the other small statics the game reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        private static float _deltaTime;
        internal static bool InFixedStep;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        internal static int frameCount { get; private set; }
        public static float deltaTime => InFixedStep ? fixedDeltaTime : _deltaTime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            _deltaTime = dt * timeScale;
            time += _deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            time = unscaledTime = unscaledDeltaTime = _deltaTime = 0f;
            frameCount = 0;
            InFixedStep = false;
        }
    }

    /// <summary>The keys the game reads; joystick buttons count on from Joystick1Button0, 20 a pad.</summary>
    public enum KeyCode
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        LeftBracket = 91,
        RightBracket = 93,
        A = 97,
        D = 100,
        S = 115,
        U = 117,
        W = 119,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F6 = 287,
        Mouse0 = 323, Mouse1,
        Joystick1Button0 = 350,
    }

    /// <summary>Keys, joystick buttons and named axes as the host set them for the current frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static string[] JoystickNames = new string[0];
        private static HashSet<KeyCode> _frameKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _previousKeys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        internal static void BeginFrame()
        {
            _previousKeys = _frameKeys;
            _frameKeys = new HashSet<KeyCode>(HeldKeys);
        }

        internal static void Reset()
        {
            HeldKeys.Clear();
            Axes.Clear();
            JoystickNames = new string[0];
            _frameKeys = new HashSet<KeyCode>();
            _previousKeys = new HashSet<KeyCode>();
            mousePosition = Vector3.zero;
        }

        public static bool anyKey => _frameKeys.Count > 0;
        public static bool GetKey(KeyCode key) => _frameKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _frameKeys.Contains(key) && !_previousKeys.Contains(key);
        /// <summary>
        /// An axis the host never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static string[] GetJoystickNames() => (string[])JoystickNames.Clone();
    }

    public enum RuntimePlatform { LinuxPlayer, OSXPlayer }

    public enum SystemLanguage { English }

    public static class Application
    {
        /// <summary>
        /// Always reports LinuxPlayer in this stub, unlike Unity, which reports the platform the
        /// player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Always English here, unlike Unity, which reports the operating system's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// The program's base directory here, unlike Unity, which gives the game's own data folder.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory;
        internal static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static string loadedLevelName => Runtime.LoadedLevelName;

        /// <summary>Loads at the end of the frame: everything not kept is destroyed, then the level is built.</summary>
        public static void LoadLevel(string name) => Request(name, false);

        public static void LoadLevelAdditive(string name) => Request(name, true);

        public static AsyncOperation LoadLevelAsync(string name) => Request(name, false);

        private static AsyncOperation Request(string name, bool additive)
        {
            var op = new AsyncOperation();
            Runtime.PendingLoads.Add((name, additive, op));
            return op;
        }

        public static void Quit() => EngineHost.QuitRequested = true;

        /// <summary>
        /// This stub only logs the URL, unlike Unity, which opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Opening URL: " + url);
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>A fixed display: 1920 x 1080 at 60 Hz on the desktop, with a few modes to pick from.</summary>
    public static class Screen
    {
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
        };

        /// <summary>
        /// A fixed value here, unlike Unity, which reports the desktop's actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// The preferred refresh rate is ignored in this stub, unlike Unity, which uses it when
        /// switching modes.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset() => SetResolution(1920, 1080, true, 60);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects => false;
    }

    public static class Debug
    {
        internal static void Log(object message) => EngineHost.Write(Convert.ToString(message, CultureInfo.InvariantCulture));
        public static void LogWarning(object message) => EngineHost.Write("Warning: " + message);

        internal static void LogError(object message) => EngineHost.Write("Error: " + message);

        internal static void LogException(Exception exception) => EngineHost.Write("Exception: " + exception);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// These draw nothing in this stub, unlike Unity, which draws them in the scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Values kept in one file under the persistent data folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) _values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
                return _values;
            }
        }

        internal static void Reset() => _values = null;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));

        /// <summary>
        /// Rewrites the whole file on every set, unlike Unity, which keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }

        public string text { get; }
    }

    /// <summary>
    /// Text assets are the files of the Resources folder beside the program, looked up by path
    /// without extension; game objects are the prefabs the host registered; nothing else is found.
    /// </summary>
    public static class Resources
    {
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Only GameObject and TextAsset can be found in this stub, so any other type gives null,
        /// unlike Unity, which loads any asset type.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return Runtime.LoadPrefab(path) as T;
            if (typeof(T) != typeof(TextAsset)) return null;
            string directory = Path.Combine(Folder, Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(directory)) return null;
            string file = Directory.GetFiles(directory, Path.GetFileName(path) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)) as T;
        }

        /// <summary>
        /// Any type but TextAsset gives an empty array here, unlike Unity.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string directory = Path.Combine(Folder, path);
            if (typeof(T) != typeof(TextAsset) || !Directory.Exists(directory)) return new T[0];
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (T)(Object)new TextAsset(Path.GetFileNameWithoutExtension(f), File.ReadAllText(f)))
                .ToArray();
        }
    }

    public struct LayerMask
    {
        internal static readonly string[] Names = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] ?? string.Empty : string.Empty;
    }
}
