// Stand-in for the Unity engine (UnityEngine): the frame loop the host drives, Time, Application,
// Screen, Input, PlayerPrefs and Debug. Device values are settings the host (player/) fills in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The engine's player loop: the host calls Frame once per frame.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> sSceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> sPendingDestroy = new List<Object>();
        public static int frameCount { get; private set; }

        /// <summary>Runs one frame: physics, Update, LateUpdate, OnGUI, then the destroys asked for.</summary>
        public static void Frame(float iUnscaledDelta)
        {
            Time.Advance(iUnscaledDelta);
            // Physics here advances once per frame by the scaled frame delta, whereas Unity steps
            // it by fixedDeltaTime, which can run several times in one frame or not at all.
            Physics.Step(Time.deltaTime);
            MonoBehaviour[] list = sBehaviours.ToArray();
            foreach (MonoBehaviour b in list)
            {
                if (!Lifecycle.Live(b) || b.mStarted) continue;
                b.mStarted = true;
                Lifecycle.CallByName(b, "Start", null);
            }
            foreach (MonoBehaviour b in list) if (Lifecycle.Live(b) && b.mStarted) Lifecycle.CallByName(b, "Update", null);
            foreach (MonoBehaviour b in list) if (Lifecycle.Live(b) && b.mStarted) Lifecycle.CallByName(b, "LateUpdate", null);
            foreach (Animation a in Object.FindObjectsOfType<Animation>()) if (a.enabled) a.Advance(Time.deltaTime);
            GUI.BeginFrame();
            // OnGUI runs once per frame in this stub, whereas Unity calls it at least twice per
            // frame (once for layout and once for repaint) and again for each input event.
            foreach (MonoBehaviour b in list) if (Lifecycle.Live(b) && b.mStarted) Lifecycle.CallByName(b, "OnGUI", null);
            GUI.EndFrame();
            FlushDestroys();
            Input.EndFrame();
            frameCount++;
        }

        internal static void FlushDestroys()
        {
            while (sPendingDestroy.Count > 0)
            {
                Object[] l = sPendingDestroy.ToArray();
                sPendingDestroy.Clear();
                foreach (Object o in l) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.mDestroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (Transform c in go.transform.mChildren.ToArray()) DestroyNow(c.gameObject);
                    foreach (Component c in go.mComponents.ToArray()) if (!(c is Transform)) DestroyNow(c);
                    go.transform.mParent?.mChildren.Remove(go.transform);
                    go.transform.mDestroyed = true;
                    go.mDestroyed = true;
                    sSceneObjects.Remove(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    if (c is MonoBehaviour b)
                    {
                        Lifecycle.Destroyed(b);
                        sBehaviours.Remove(b);
                    }
                    c.mDestroyed = true;
                    c.gameObject.mComponents.Remove(c);
                    break;
                default:
                    o.mDestroyed = true;
                    break;
            }
        }

        /// <summary>Destroys every scene object, for a host that starts over.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sSceneObjects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            sSceneObjects.Clear(); sBehaviours.Clear(); sPendingDestroy.Clear();
            Time.Reset();
            Input.Clear();
        }

    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This value moves only when the host calls Engine.Frame, so it stays fixed within a
        /// frame, whereas Unity reads the real clock on every access.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// This is the same value as time, and Reset zeroes both; Unity's timeSinceLevelLoad starts
        /// again from zero each time a scene loads.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledTime => unscaledTime;
        public static int frameCount => Engine.frameCount;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }
        internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0; timeScale = 1; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        /// <summary>Setting: the folder that stands for the device's persistent data.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// These three values are fixed whatever the host runs on: the platform is always Android,
        /// isMobilePlatform is always true and isEditor is always false. Unity reports the device
        /// actually in use.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isMobilePlatform => true;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.game.runner";
        public static string productName { get; set; } = "Game";
        public static event Action<string, string, LogType> logMessageReceived;
        /// <summary>
        /// This stub only writes the URL to the log, whereas Unity hands the URL to the system to
        /// open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        internal static void Log(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>The device's input as the host feeds it for the coming frame.</summary>
    public static class Input
    {
        static readonly List<Touch> sTouches = new List<Touch>();
        static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>();
        static bool sMouseDown, sMouseUp;

        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; } = new Vector3(0, -1, 0);
        public static int touchCount => sTouches.Count;
        public static Touch[] touches => sTouches.ToArray();
        public static Touch GetTouch(int i) => sTouches[i];
        public static bool GetKey(KeyCode k) => sHeld.Contains(k);
        public static bool GetKeyDown(KeyCode k) => sDown.Contains(k);
        public static bool GetKeyUp(KeyCode k) => sUp.Contains(k);
        /// <summary>
        /// Only button 0 can report a press or release here, driven by the finger with id 0, so
        /// buttons 1 and 2 always give false. Unity reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int b) => b == 0 && sMouseDown;
        public static bool GetMouseButtonUp(int b) => b == 0 && sMouseUp;

        /// <summary>Host: one touch for the coming frame; the mouse follows the first finger.</summary>
        public static void AddTouch(Touch t)
        {
            sTouches.Add(t);
            if (t.fingerId != 0) return;
            mousePosition = t.position;
            if (t.phase == TouchPhase.Began) sMouseDown = true;
            else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) sMouseUp = true;
        }
        /// <summary>Host: a key pressed this frame; it is released (GetKeyUp) the next.</summary>
        public static void PressKey(KeyCode k) { sDown.Add(k); sHeld.Add(k); }
        internal static void EndFrame()
        {
            sTouches.Clear();
            sUp.Clear();
            sUp.UnionWith(sDown);
            sHeld.ExceptWith(sDown);
            sDown.Clear();
            sMouseDown = sMouseUp = false;
        }
        internal static void Clear() { sTouches.Clear(); sHeld.Clear(); sDown.Clear(); sUp.Clear(); sMouseDown = sMouseUp = false; }
    }

    /// <summary>Preferences kept in a file in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> sValues;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues != null) return sValues;
                sValues = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string l in File.ReadAllLines(FilePath))
                    {
                        int i = l.IndexOf('=');
                        if (i > 0) sValues[Uri.UnescapeDataString(l.Substring(0, i))] = Uri.UnescapeDataString(l.Substring(i + 1));
                    }
                return sValues;
            }
        }
        public static int GetInt(string k, int d = 0) => Values.TryGetValue(k, out string v) && int.TryParse(v, out int r) ? r : d;
        public static float GetFloat(string k, float d = 0) => Values.TryGetValue(k, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : d;
        public static string GetString(string k, string d = "") => Values.TryGetValue(k, out string v) ? v : d;
        /// <summary>
        /// Each Set call rewrites the whole file at once, whereas Unity keeps changes in memory
        /// until PlayerPrefs.Save is called or the application quits.
        /// </summary>
        public static void SetInt(string k, int v) { Values[k] = v.ToString(CultureInfo.InvariantCulture); Save(); }
        public static void SetFloat(string k, float v) { Values[k] = v.ToString(CultureInfo.InvariantCulture); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
        }
        /// <summary>Forgets the values read, so that they are read again from the folder set now.</summary>
        public static void Reload() { sValues = null; }
    }

    public static class Debug
    {
        /// <summary>Setting: a development build (off unless the host asks for it).</summary>
        public static bool isDebugBuild { get; set; }
        /// <summary>Where the log goes; standard output unless the host points it elsewhere.</summary>
        public static TextWriter output { get; set; } = Console.Out;
        static void Write(string prefix, object m, LogType type)
        {
            string text = m?.ToString() ?? "Null";
            output.WriteLine(prefix + text);
            Application.Log(text, "", type);
        }
        public static void Log(object m) => Write("", m, LogType.Log);
        public static void Log(object m, Object context) => Log(m);
        public static void LogWarning(object m) => Write("Warning: ", m, LogType.Warning);
        public static void LogWarning(object m, Object context) => LogWarning(m);
        public static void LogError(object m) => Write("Error: ", m, LogType.Error);
        public static void LogError(object m, Object context) => LogError(m);
        public static void LogException(Exception e)
        {
            output.WriteLine("Exception: " + e);
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawRay(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 b, Color c, float d) { }
        public static void Break() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string m) : base(m) { } }
    public static class Assert
    {
        /// <summary>
        /// These checks run in every build here, whereas Unity's Assert methods carry a Conditional
        /// attribute on UNITY_ASSERTIONS, so builds without that symbol leave the calls out.
        /// </summary>
        public static void IsTrue(bool c, string m = null) { if (!c) throw new AssertionException(m ?? "Assertion failed"); }
        public static void IsNull(object o, string m = null) => IsTrue(o == null || o.Equals(null), m ?? "Value was not null");
        public static void AreEqual<T>(T a, T b, string m = null) => IsTrue(Equals(a, b), m ?? $"Values are not equal: {a} {b}");
        public static void AreNotEqual<T>(T a, T b, string m = null) => IsTrue(!Equals(a, b), m ?? $"Values are equal: {a}");
    }
}
