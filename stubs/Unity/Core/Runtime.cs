// Stand-in for Unity's runtime services: Time, Application, Debug, Screen, attributes and enums.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static int captureFramerate { get; set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float realtimeSinceStartup { get { return (float)Clock.Elapsed.TotalSeconds; } }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        /// <summary>The desktop's resolution (the stand-in's monitor is 1920×1080), whatever the window size.</summary>
        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>A desktop screen has no notches: the whole screen is safe.</summary>
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }

        /// <summary>Like the standalone player, also keeps the size and mode in PlayerPrefs for the next start.</summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // Width and height change at once here. In Unity the switch takes effect at the end of
            // the frame, so Screen.width and height report the old size until then.
            width = w;
            height = h;
            fullScreenMode = mode;
            PlayerPrefs.SetInt("Screenmanager Resolution Width", w);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", h);
            PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int)mode);
        }

        /// <summary>At the player's start: the size and mode the last run kept, if any.</summary>
        internal static void Restore()
        {
            if (PlayerPrefs.HasKey("Screenmanager Resolution Width"))
                SetResolution(PlayerPrefs.GetInt("Screenmanager Resolution Width"), PlayerPrefs.GetInt("Screenmanager Resolution Height"),
                              (FullScreenMode)PlayerPrefs.GetInt("Screenmanager Fullscreen mode"));
        }
    }

    public static class Application
    {
        /// <summary>
        /// Starts at 60 here. Unity's default is -1, which leaves the rate to the platform.
        /// </summary>
        public static int targetFrameRate { get; set; } = 60;
        public static string productName { get { return "GarvoRia"; } }
        public static string companyName { get { return "GarvoRia"; } }

        /// <summary>The folder from the setting STANDIN_DATA, else Unity's Linux default.</summary>
        public static string persistentDataPath
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (string.IsNullOrEmpty(s))
                    s = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
                System.IO.Directory.CreateDirectory(s);
                return s;
            }
        }

        public static void Quit() { Quit(0); }
        public static void Quit(int exitCode) { StandIn.Player.RequestQuit(exitCode); }
        /// <summary>
        /// Only logs the URL. Unity opens it with the system's default handler, such as a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[OpenURL] " + url); }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string mark, object message)
        {
            // Line breaks are flattened to " | " so each message stays on one console line. Unity
            // keeps multi-line messages as they are, and this stub adds no stack trace.
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
            lock (gate) Console.Out.WriteLine(mark + text);
            Console.Out.Flush();
        }

        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("[warning] ", message); }
        public static void LogWarning(object message, Object context) { Write("[warning] ", message); }
        public static void LogError(object message) { Write("[error] ", message); }
        public static void LogError(object message, Object context) { Write("[error] ", message); }
        public static void LogException(Exception e) { Write("[exception] ", e); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    public class TextAsset : Object
    {
        public readonly byte[] bytes;
        public TextAsset(string text) { bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] data) { bytes = data; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public override string ToString() { return text; }
    }
}
