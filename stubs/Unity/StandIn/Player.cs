// Stand-in only: the engine's player loop (frames, lifecycle order, quitting) and input injection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.StandIn
{
    public enum Phase { Immediate, Update, EndOfFrame }

    public static class Player
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        private static bool quitRequested;

        /// <summary>Exceptions thrown by game code since the last Reset (each is also logged).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static int ExitCode { get; private set; }

        internal static void Register(Component c) { if (c is MonoBehaviour mb) Behaviours.Add(mb); }
        internal static void Unregister(Component c) { if (c is MonoBehaviour mb) { Behaviours.Remove(mb); mb.StopAllCoroutines(); mb.invokes.Clear(); } }
        internal static void QueueDestroy(Object o, float delay) { pendingDestroy.Add((o, Time.time + delay)); }
        internal static void RequestQuit(int code) { quitRequested = true; ExitCode = code; }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        /// <summary>Destroys every object and puts time, input, the screen and the quit state back to a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.All.ToArray())
                if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
            GameObject.All.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            pendingDestroy.Clear();
            Exceptions.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.captureFramerate = 0;
            Time.timeScale = 1f;
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1, true);
            QualitySettings.vSyncCount = 1;
            StandInInput.Reset();
            quitRequested = false;
            ExitCode = 0;
            PlayerPrefs.Reload();
        }

        private static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.enabledCalled && mb.gameObject != null && mb.gameObject.activeInHierarchy;
        }

        /// <summary>One frame in Unity's order: input, Start, Update, coroutines, Invoke, LateUpdate, end of frame.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            // This frame sends no FixedUpdate, while Unity's player loop calls FixedUpdate on its
            // fixed timestep ahead of Update.
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;
            StandInInput.BeginFrame();

            MonoBehaviour[] list = Behaviours.ToArray();
            foreach (MonoBehaviour mb in list)
                if (!mb.started && Live(mb))
                {
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            foreach (MonoBehaviour mb in list)
                if (mb.started && Live(mb)) Messages.Send(mb, "Update");
            foreach (Coroutine co in Coroutines.ToArray()) co.Step(Phase.Update);
            foreach (MonoBehaviour mb in list) RunInvokes(mb);
            foreach (MonoBehaviour mb in list)
                if (mb.started && Live(mb)) Messages.Send(mb, "LateUpdate");
            foreach (var p in pendingDestroy.ToArray())
                if (p.at <= Time.time)
                {
                    pendingDestroy.Remove(p);
                    p.obj.DestroyNow();
                }
            Rendering.RenderPipelineManager.Render();
            foreach (Coroutine co in Coroutines.ToArray()) co.Step(Phase.EndOfFrame);
            Coroutines.RemoveAll(c => c.Done);
        }

        private static void RunInvokes(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.invokes.Count == 0 || !mb.gameObject.activeInHierarchy) return;
            foreach (Invocation inv in mb.invokes.ToArray())
            {
                if (Time.time < inv.At || !mb.invokes.Contains(inv)) continue;
                if (inv.Repeat > 0f) inv.At += inv.Repeat; else mb.invokes.Remove(inv);
                MethodInfo m = Messages.Find(mb.GetType(), inv.Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.Method + " couldn't be called.");
                    mb.invokes.Remove(inv);
                    continue;
                }
                Messages.Send(mb, inv.Method);
            }
        }

        public static void Frames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++) Frame(dt);
        }

        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds - dt * 0.5f;
            while (Time.unscaledTime < end) Frame(dt);
        }

        /// <summary>Calls the RuntimeInitializeOnLoadMethod methods of the given load types in the loaded assemblies.</summary>
        private static void RunInitMethods(params RuntimeInitializeLoadType[] types)
        {
            foreach (RuntimeInitializeLoadType when in types)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    string n = a.GetName().Name ?? "";
                    if (a.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit")) continue;
                    Type[] ts;
                    try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = Array.FindAll(e.Types, t => t != null); }
                    foreach (Type t in ts)
                        foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                            if (attr == null || attr.loadType != when) continue;
                            try { m.Invoke(null, null); }
                            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
                        }
                }
        }

        /// <summary>Loads the scene and runs frames in real time (or at captureFramerate) until Application.Quit.</summary>
        public static int Run(Action buildScene)
        {
            // The standalone player starts with the resolution and quality level its last run kept.
            Screen.Restore();
            QualitySettings.Restore();
            RunInitMethods(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            buildScene();
            RunInitMethods(RuntimeInitializeLoadType.AfterSceneLoad);
            var lines = new ConcurrentQueue<string>();
            if (Console.IsInputRedirected)
                new Thread(() => { string l; while ((l = Console.In.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
            float waitUntil = 0f;
            string shot = null;
            double last = Time.Clock.Elapsed.TotalSeconds;
            while (!quitRequested)
            {
                float dt;
                if (Time.captureFramerate > 0) dt = 1f / Time.captureFramerate;
                else
                {
                    // QualitySettings.vSyncCount is not read here, and a target rate of zero or
                    // less paces the loop at 60 frames a second. Unity's standalone player lets
                    // vSync override targetFrameRate, and with the default of -1 and vSync off it
                    // runs as fast as it can.
                    double frame = 1.0 / Mathf.Max(1, Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
                    double wait = last + frame - Time.Clock.Elapsed.TotalSeconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                    double now = Time.Clock.Elapsed.TotalSeconds;
                    dt = (float)Math.Min(now - last, Time.maximumDeltaTime);
                    last = now;
                }
                if (!StandInInput.Busy && Time.unscaledTime >= waitUntil && lines.TryDequeue(out string line))
                    Command(line.Trim(), ref waitUntil, ref shot);
                Frame(dt);
                if (shot != null)
                {
                    ScreenCapture.CaptureScreenshot(shot);
                    Debug.Log("[standin] shot " + shot);
                    shot = null;
                }
            }
            // Leaving the loop saves PlayerPrefs but destroys no objects in this method, whereas
            // Unity's player sends OnDisable and OnDestroy to live objects when it quits.
            PlayerPrefs.Save();
            return ExitCode;
        }

        private static void Command(string line, ref float waitUntil, ref string shot)
        {
            if (line.Length == 0 || line.StartsWith("#")) return;
            string[] p = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = p.Length > 1 ? p[1].Trim() : "";
            CultureInfo inv = CultureInfo.InvariantCulture;
            string action = p[0].ToLowerInvariant();
            switch (action)
            {
                case "wait": waitUntil = Time.unscaledTime + float.Parse(arg, inv); break;
                case "key": StandInInput.PressKey(arg); break;
                case "type": StandInInput.Type(arg); break;
                case "scroll": StandInInput.Scroll(float.Parse(arg, inv)); break;
                case "shot": shot = arg; break;
                case "quit": RequestQuit(0); break;
                case "move":
                case "click":
                    string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Vector2 pos;
                    if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, inv, out float x) && float.TryParse(xy[1], NumberStyles.Float, inv, out float y))
                        pos = new Vector2(x, y);
                    else if (!StandInInput.CentreOf(arg, out pos))
                    {
                        Debug.LogWarning("[standin] no visible object named " + arg);
                        break;
                    }
                    if (action == "move") StandInInput.MouseMove(pos); else StandInInput.Click(pos);
                    break;
                case "drag":
                    float[] v = Array.ConvertAll(arg.Split(' ', StringSplitOptions.RemoveEmptyEntries), a => float.Parse(a, inv));
                    StandInInput.Drag(new Vector2(v[0], v[1]), new Vector2(v[2], v[3]));
                    break;
                default: Debug.LogWarning("[standin] unknown action: " + line); break;
            }
        }
    }

    /// <summary>Input injection: each call takes effect on the next frame.</summary>
    public static class StandInInput
    {
        private static readonly List<List<Action>> batches = new List<List<Action>>();
        private static Vector2 lastPos;

        internal static bool Busy { get { return batches.Count > 0; } }

        private static void At(int frame, Action a)
        {
            while (batches.Count <= frame) batches.Add(new List<Action>());
            batches[frame].Add(a);
        }

        internal static void Reset()
        {
            batches.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = null;
            lastPos = Vector2.zero;
        }

        internal static void BeginFrame()
        {
            Mouse m = Mouse.current;
            m.scroll.value = Vector2.zero;
            if (batches.Count > 0)
            {
                foreach (Action a in batches[0]) a();
                batches.RemoveAt(0);
            }
            m.delta.value = m.position.value - lastPos;
            lastPos = m.position.value;
        }

        /// <summary>Maps "1" to digit1, "esc" to escape, "C" to c; other names are control names.</summary>
        private static string KeyName(string name)
        {
            string n = name.Trim();
            if (n.Length == 1 && char.IsDigit(n[0])) return "digit" + n;
            if (n.Equals("esc", StringComparison.OrdinalIgnoreCase)) return "escape";
            if (n.Equals("return", StringComparison.OrdinalIgnoreCase)) return "enter";
            return n;
        }

        /// <summary>Presses a key for one frame, then releases it.</summary>
        public static void PressKey(string name)
        {
            KeyControl k = Keyboard.current[KeyName(name)];
            At(0, () => k.Set(true));
            At(1, () => k.Set(false));
        }

        /// <summary>Types the text this frame into the focused input field.</summary>
        public static void Type(string text)
        {
            At(0, () => Keyboard.current.typed = text);
            At(1, () => Keyboard.current.typed = "");
        }

        public static void MouseMove(Vector2 screenPos) { At(0, () => Mouse.current.position.value = screenPos); }
        public static void MouseDown() { At(0, () => Mouse.current.leftButton.Set(true)); }
        public static void MouseUp() { At(0, () => Mouse.current.leftButton.Set(false)); }
        public static void Scroll(float dy) { At(0, () => Mouse.current.scroll.value = new Vector2(0f, dy)); }

        /// <summary>Moves to the point and presses there this frame, releases on the next.</summary>
        public static void Click(Vector2 screenPos)
        {
            At(0, () => { Mouse.current.position.value = screenPos; Mouse.current.leftButton.Set(true); });
            At(1, () => Mouse.current.leftButton.Set(false));
        }

        /// <summary>Presses at from, moves to to over four frames, releases there on the next.</summary>
        public static void Drag(Vector2 from, Vector2 to)
        {
            At(0, () => { Mouse.current.position.value = from; Mouse.current.leftButton.Set(true); });
            for (int i = 1; i <= 4; i++)
            {
                Vector2 p = Vector2.Lerp(from, to, i / 4f);
                At(i, () => Mouse.current.position.value = p);
            }
            At(5, () => Mouse.current.leftButton.Set(false));
        }

        /// <summary>Screen centre of the first active UI object with the given name.</summary>
        public static bool CentreOf(string name, out Vector2 pos)
        {
            pos = default(Vector2);
            foreach (GameObject go in GameObject.All)
                if (!go.destroyed && go.name == name && go.activeInHierarchy && go.transform is RectTransform rt)
                {
                    var c = new Vector3[4];
                    rt.GetWorldCorners(c);
                    pos = (c[0] + c[2]) * 0.5f;
                    return true;
                }
            return false;
        }
    }
}
