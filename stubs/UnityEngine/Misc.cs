// Stand-in for UnityEngine's Time, Application, Debug, Screen, Cursor, Input, KeyCode, Resources, TextAsset, SystemInfo and UnityException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    // Times are kept in double and read as float; during a FixedUpdate step deltaTime/time read the fixed values, as in the engine.
    public static partial class Time
    {
        internal static double s_Time, s_UnscaledTime, s_Realtime, s_FixedTime;
        internal static bool s_InFixed;
        static float s_Delta, s_UnscaledDelta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledDeltaTime => s_InFixed ? fixedUnscaledDeltaTime : s_UnscaledDelta;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float unscaledTime => (float)s_UnscaledTime;
        public static float fixedTime => (float)s_FixedTime;
        public static float realtimeSinceStartup => (float)s_Realtime;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_UnscaledDelta = dt;
            s_Delta = dt * timeScale;
            s_Time += s_Delta;
            s_UnscaledTime += dt;
            s_Realtime += dt;
        }
        internal static void ResetState()
        {
            s_Time = s_UnscaledTime = s_Realtime = s_FixedTime = 0;
            s_Delta = s_UnscaledDelta = 0f;
            s_InFixed = false;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Greek = 16, Italian = 21, Japanese = 22, Korean = 23,
        Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Turkish = 37, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static partial class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isConsolePlatform => false;
        /// <summary>
        /// This stub always reports "1.0", whereas Unity returns the version string set in the
        /// project's player settings.
        /// </summary>
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        // The GAME_DATA environment variable, else a folder in the user's local application data; created if missing.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TankGame");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "el": return SystemLanguage.Greek;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "pl": return SystemLanguage.Polish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "tr": return SystemLanguage.Turkish;
                    // Any language not listed above gives English in this stub; Unity instead
                    // returns that language's own value, or Unknown.
                    default: return SystemLanguage.English;
                }
            }
        }

        public static void Quit()
        {
            if (EngineHost.quitRequested) return;
            EngineHost.quitRequested = true;
            EngineHost.SendToAll("OnApplicationQuit");
        }
        /// <summary>
        /// This stub only writes the URL to the console, whereas Unity hands it to the operating
        /// system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        internal static void ResetState() { targetFrameRate = -1; }
    }

    public static partial class Debug
    {
        public static bool isDebugBuild => false;
        static void Write(string prefix, object message)
        {
            lock (Console.Out) Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void Assert(bool condition) { if (!condition) Write("Error: ", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Error: ", message); }
        // drawing goes to the scene view, which this host has not got
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static partial class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, whereas Unity reports the current size of the game
        /// window or screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static partial class SystemInfo
    {
        /// <summary>
        /// This stub returns the machine name, whereas Unity returns an identifier derived from the
        /// device's hardware.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9
    }

    // Keys pressed by the host (EngineHost.PressKey) are down for the next frame.
    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>();
        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_Pressed);
            s_Pressed.Clear();
        }
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        static KeyCode KeyFromName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            string n = name.Trim().Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (Enum.TryParse(n, true, out KeyCode k)) return k;
            switch (n.ToLowerInvariant())
            {
                case "enter": return KeyCode.Return;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "esc": return KeyCode.Escape;
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }
        public string text
        {
            get
            {
                var b = m_Bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public override string ToString() => text;
    }

    // Resources.Load: an asset the host registered; else a text file from the Resources folder beside the program;
    // else, for art (sprites, textures, materials, fonts, sounds...), a blank placeholder of the asked type; else null.
    public static partial class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> s_Placeholders = new Dictionary<(string, Type), Object>();
        static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes", ".xml", ".html", ".htm", ".yaml", ".fnt", "" };

        internal static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            string p = Normalize(path);
            if (EngineHost.s_Resources.TryGetValue(p, out var asset) && Object.IsAlive(asset))
            {
                if (type.IsInstanceOfType(asset)) return asset;
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(p);
                if (file != null) return new TextAsset(File.ReadAllBytes(file), Path.GetFileName(p));
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset)
                || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                return null;
            if (!s_Placeholders.TryGetValue((p, type), out var ph) || !Object.IsAlive(ph))
            {
                ph = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type);
                ph.name = Path.GetFileName(p);
                s_Placeholders[(p, type)] = ph;
            }
            return ph;
        }

        static string FindFile(string p)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            foreach (var ext in TextExtensions)
            {
                string f = Path.Combine(dir, p + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }
    }
}
