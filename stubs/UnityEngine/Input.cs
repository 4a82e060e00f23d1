// Stand-in for the Unity engine: Input, Time, Screen, Cursor, QualitySettings, Application and Debug (state the host sets).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27, Space = 32, Plus = 43, Minus = 45, Equals = 61,
        A = 97, B = 98, C = 99, D = 100, E = 101, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, W = 119, X = 120, Z = 122,
        KeypadMinus = 269, KeypadPlus = 270, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, RightControl = 305, LeftControl = 306
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        static readonly bool[] Buttons = new bool[3], ButtonsDown = new bool[3], ButtonsUp = new bool[3];

        static Vector3 s_MousePosition;

        // A locked cursor stays at the centre of the view.
        public static Vector3 mousePosition
        {
            get => Cursor.lockState == CursorLockMode.Locked ? new Vector3(Screen.width / 2f, Screen.height / 2f, 0f) : s_MousePosition;
            private set => s_MousePosition = value;
        }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button < 3 && Buttons[button];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && ButtonsDown[button];
        public static bool GetMouseButtonUp(int button) => button >= 0 && button < 3 && ButtonsUp[button];
        /// <summary>
        /// Only the name "Cancel" is known here, read from the Escape key, and any other name gives
        /// false, whereas Unity reads the button from the project's input settings and throws for a
        /// name that is not set up.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Cancel" && Down.Contains(KeyCode.Escape);

        public static void SetKey(KeyCode key, bool down)
        {
            if (down && Held.Add(key)) Down.Add(key);
            else if (!down) Held.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (Buttons[button] == down) return;
            Buttons[button] = down;
            if (down) ButtonsDown[button] = true;
            else ButtonsUp[button] = true;
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetScrollDelta(Vector2 delta) => mouseScrollDelta = delta;

        internal static void EndFrame()
        {
            Down.Clear();
            Array.Clear(ButtonsDown, 0, 3);
            Array.Clear(ButtonsUp, 0, 3);
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            Held.Clear();
            Array.Clear(Buttons, 0, 3);
            mousePosition = Vector3.zero;
        }
    }

    public static class Time
    {
        static float s_TimeScale = 1f;
        internal static float Now;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * s_TimeScale;
            Now += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void LevelLoaded() => timeSinceLevelLoad = 0f;

        internal static void Reset()
        {
            s_TimeScale = 1f;
            Now = deltaTime = unscaledDeltaTime = timeSinceLevelLoad = 0f;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Both sizes are settable here and start at fixed values, whereas in Unity width and
        /// height are read-only and report the real screen or window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        static int s_Level = 3;
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int level) => s_Level = level;
    }

    public enum SystemLanguage { English = 10, German = 15, Russian = 30 }

    public static class Application
    {
        static string s_DataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>
        /// The path here is settable, defaults to a folder under the system temp path, and each
        /// read creates that folder, whereas in Unity the property is read-only and points to the
        /// platform's per-application data folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(s_DataPath);
                return s_DataPath;
            }
            set => s_DataPath = value;
        }

        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// The call does nothing here, whereas Unity opens the URL with the system's default
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { }
    }

    public enum LogType { Error, Warning, Log }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, Console.Out, "", message);
        public static void LogWarning(object message) => Write(LogType.Warning, Console.Error, "Warning: ", message);
        public static void LogError(object message) => Write(LogType.Error, Console.Error, "Error: ", message);

        static void Write(LogType type, TextWriter writer, string prefix, object message)
        {
            string text = message?.ToString() ?? "Null";
            writer.WriteLine(prefix + text);
            Engine.Log(type, text);
        }
    }
}
