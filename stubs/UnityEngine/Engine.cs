// Stand-in for Unity's engine statics (Time, Input, Application, Debug, Screen, SystemInfo), their enums and
// the script attributes, plain: values the player loop sets, keys the start holds, logs printed to stdout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum StackTraceLogType { None, ScriptOnly, Full }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Russian = 30, Spanish = 34,
        ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>Set by the player loop: frames of 1/60 s; deltaTime is fixedDeltaTime inside FixedUpdate.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>No touches, no mouse, no axes; keys are held and released by the start (SetKey).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount { get { return 0; } }
        /// <summary>
        /// This returns an empty Touch for any index, unlike Unity, which throws when the index is
        /// not below touchCount.
        /// </summary>
        public static Touch GetTouch(int index) { return new Touch(); }
        public static bool GetMouseButton(int button) { return false; }
        public static float GetAxis(string axisName) { return 0; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        /// <summary>True only in the first frame after the key became held.</summary>
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>
        /// SetKey is not part of Unity's Input. A newly held key goes into pressed, and NextFrame
        /// moves it into down for one frame, which is what GetKeyDown reads. Holding a key that is
        /// already held changes nothing.
        /// </summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && Input.held.Add(key)) pressed.Add(key);
            if (!held) Input.held.Remove(key);
        }

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void Clear() { held.Clear(); pressed.Clear(); down.Clear(); }
    }

    public static class Application
    {
        /// <summary>Set by Quit(); the start ends when it sees it.</summary>
        public static bool quitRequested;

        /// <summary>
        /// These are fixed to Android and English whatever machine runs the program, unlike Unity,
        /// which reports the real platform and language.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;
        public static StackTraceLogType stackTraceLogType { get; set; } = StackTraceLogType.ScriptOnly;

        /// <summary>Env GAME_DATA_PATH, else "save" under the current directory (created).</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "save");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { Console.WriteLine("Application.Quit"); quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        /// <summary>The exception with its stack, less the reflection frames of the player loop's calls.</summary>
        public static void LogException(Exception exception)
        {
            var lines = exception.ToString().Split('\n').Where(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_"));
            Console.WriteLine("Exception: " + string.Join("\n", lines));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain writable fields starting at 1280 by 720, whereas Unity's are read-only
        /// properties giving the real screen size.
        /// </summary>
        public static int width = 1280, height = 720;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is a fixed name, unlike Unity, which reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Stand-in PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    // ---- attributes on game scripts (the editor reads them; RequireComponent is applied by AddComponent) ----

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute
    {
        /// <summary>
        /// The menu name is dropped, whereas the Unity editor uses it to place the script in its
        /// Add Component menu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor is here, whereas Unity also takes two or three required
        /// types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
