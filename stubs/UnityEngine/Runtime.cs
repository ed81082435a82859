// Stand-in for the Unity engine: Time, Debug, Application, PlayerPrefs, Input, Screen, settings classes and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the current frame's deltaTime as it is, unlike Unity, which smooths it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Counts only the time handed to Advance, unlike Unity, which reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedTime => time;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333f;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int captureFramerate { get; set; }
        internal static float levelLoadTime;
        /// <summary>
        /// The dt is taken as is and is never capped at maximumDeltaTime, unlike Unity, which
        /// clamps each frame's deltaTime to that value.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; unscaledTime += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = levelLoadTime = 0; frameCount = 0; timeScale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild { get; } = !string.Equals(Environment.GetEnvironmentVariable("DEBUG_BUILD"), "false", StringComparison.OrdinalIgnoreCase)
                                                   && Environment.GetEnvironmentVariable("DEBUG_BUILD") != "0";
        static void Write(LogType t, string s)
        {
            Console.Error.WriteLine((t == LogType.Log ? "" : t + ": ") + s);
            Application.RaiseLog(s, t == LogType.Exception ? Environment.StackTrace : "", t);
        }
        public static void Log(object m) => Write(LogType.Log, m?.ToString() ?? "Null");
        public static void Log(object m, Object context) => Log(m);
        public static void LogFormat(string f, params object[] a) => Log(string.Format(f, a));
        public static void LogWarning(object m) => Write(LogType.Warning, m?.ToString() ?? "Null");
        public static void LogWarning(object m, Object context) => LogWarning(m);
        public static void LogWarningFormat(string f, params object[] a) => LogWarning(string.Format(f, a));
        public static void LogError(object m) => Write(LogType.Error, m?.ToString() ?? "Null");
        public static void LogError(object m, Object context) => LogError(m);
        public static void LogErrorFormat(string f, params object[] a) => LogError(string.Format(f, a));
        public static void LogException(Exception e) => Write(LogType.Exception, e.ToString());
        public static void LogException(Exception e, Object context) => LogException(e);
        public static void Assert(bool c) { if (!c) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool c, object m) { if (!c) Write(LogType.Assert, m?.ToString()); }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which pauses the editor.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c = default, float d = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 a, Vector3 dir, Color c = default, float d = 0, bool depthTest = true) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum SystemLanguage { Japanese = 22, English = 10, Unknown = 42 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string Env(string k, string d) { var v = Environment.GetEnvironmentVariable(k); return string.IsNullOrEmpty(v) ? d : v; }
        public static string persistentDataPath
        {
            get { var p = Path.GetFullPath(Env("PERSISTENT_DATA_PATH", "save")); Directory.CreateDirectory(p); return p; }
        }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => Resources.Root ?? Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static RuntimePlatform platform => Enum.TryParse<RuntimePlatform>(Env("APP_PLATFORM", ""), out var p) ? p : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isShowingSplashScreen => false;
        public static string version => Env("APP_VERSION", "1.0.0");
        public static string unityVersion => "stand-in";
        public static string identifier => Env("APP_IDENTIFIER", "");
        public static string bundleIdentifier => identifier;
        public static string productName => Env("APP_PRODUCT_NAME", "");
        public static string companyName => "";
        /// <summary>
        /// Always Japanese in this stub, unlike Unity, which reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.Japanese;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
        /// <summary>Set once the game calls Quit; the host ends its loop.</summary>
        public static bool quitRequested { get; internal set; }
        public static event Action quitting;
        public static void Quit() { quitRequested = true; quitting?.Invoke(); }
        /// <summary>
        /// The exit code is ignored in this stub, unlike Unity, which hands it to the process on a
        /// desktop player.
        /// </summary>
        public static void Quit(int code) => Quit();
        /// <summary>
        /// Only writes the address to standard output, unlike Unity, which opens it with the
        /// system's handler.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
    }

    /// <summary>Saved to PlayerPrefs.txt in Application.persistentDataPath on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, string> D
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var i = line.IndexOf('\t');
                        if (i > 0) data[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                    }
                return data;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                var c = s[++i]; sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
        static void Set(string k, string v) { D[k] = v; Save(); }
        static string Get(string k, char type) => D.TryGetValue(k, out var v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null;
        public static void SetInt(string k, int v) => Set(k, "i:" + v);
        public static void SetFloat(string k, float v) => Set(k, "f:" + v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string k, string v) => Set(k, "s:" + v);
        public static int GetInt(string k, int d = 0) => int.TryParse(Get(k, 'i'), out var v) ? v : d;
        public static float GetFloat(string k, float d = 0) => float.TryParse(Get(k, 'f'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : d;
        public static string GetString(string k, string d = "") => Get(k, 's') ?? d;
        public static bool HasKey(string k) => D.ContainsKey(k);
        public static void DeleteKey(string k) { if (D.Remove(k)) Save(); }
        public static void DeleteAll() { D.Clear(); Save(); }
        public static void Save() => File.WriteAllLines(FilePath, D.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        /// <summary>Test hook: forget the in-memory copy so the next access reads the file again.</summary>
        public static void Reload() => data = null;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324 }
    public struct Touch
    {
        public int fingerId; public Vector2 position, deltaPosition; public TouchPhase phase; public int tapCount; public float deltaTime;
    }

    /// <summary>No device input; a test or the Player may press keys or the mouse for one frame through the Press* hooks.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>(), mouseHeld = new HashSet<int>();
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int i) => throw new ArgumentException("Index out of bounds.");
        public static bool anyKey => down.Count > 0 || mouseHeld.Count > 0;
        public static bool anyKeyDown => down.Count > 0 || mouseDown.Count > 0;
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        /// <summary>
        /// True only on the frame after a PressKey, just like GetKeyDown, unlike Unity, where it
        /// stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode k) => down.Contains(k);
        /// <summary>
        /// Always false, so a release is never reported, unlike Unity.
        /// </summary>
        public static bool GetKeyUp(KeyCode k) => false;
        // The default input settings' "Fire1" is the primary mouse button (a touch reads as it); other buttons are not pressed.
        public static bool GetButton(string name) => name == "Fire1" && GetMouseButton(0);
        public static bool GetButtonDown(string name) => name == "Fire1" && GetMouseButtonDown(0);
        public static bool GetButtonUp(string name) => name == "Fire1" && GetMouseButtonUp(0);
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reads the configured axis.
        /// </summary>
        public static float GetAxis(string name) => 0;
        public static bool GetMouseButton(int b) => mouseHeld.Contains(b);
        public static bool GetMouseButtonDown(int b) => mouseDown.Contains(b);
        public static bool GetMouseButtonUp(int b) => mouseUp.Contains(b);
        /// <summary>Host hook: the key reads as pressed during the next frame.</summary>
        public static void PressKey(KeyCode k) => down.Add(k);
        /// <summary>Host hook: mouse button down (true) or up (false) at a screen position, seen during the next frame.</summary>
        public static void PressMouse(int button, bool isDown, Vector3 position)
        {
            mousePosition = position;
            if (isDown) { mouseDown.Add(button); mouseHeld.Add(button); } else { mouseUp.Add(button); mouseHeld.Remove(button); }
        }
        internal static void EndFrame() { down.Clear(); mouseDown.Clear(); mouseUp.Clear(); }
        internal static void Reset() { EndFrame(); mouseHeld.Clear(); mousePosition = Vector3.zero; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
    public struct Resolution { public int width, height, refreshRate; }
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Fixed at 160 in this stub, unlike Unity, which reports the display's value or 0 when it
        /// is unknown.
        /// </summary>
        public static float dpi => 160f;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
        public static int sleepTimeout { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// Takes effect at once in this stub, unlike Unity, which applies the change when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class SystemInfo
    {
        public static string deviceModel => "stand-in";
        public static string deviceName => Environment.MachineName;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int systemMemorySize => 4096;
        public static string deviceUniqueIdentifier
        {
            get
            {
                var p = Path.Combine(Application.persistentDataPath, "device_id");
                // The identifier is a random GUID kept in the device_id file, so it changes
                // whenever the save folder is cleared, unlike Unity, which derives it from the
                // device.
                if (!File.Exists(p)) File.WriteAllText(p, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(p).Trim();
            }
        }
        /// <summary>A stand-in host runs on mains power: always full.</summary>
        public static float batteryLevel => 1f;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
        public static int GetQualityLevel() => 0;
        /// <summary>
        /// The level is ignored, so GetQualityLevel always stays 0.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    public static class Caching
    {
        public static bool ready => true;
        public static bool compressionEnabled { get; set; }
        /// <summary>
        /// Deletes nothing and still reports success.
        /// </summary>
        public static bool CleanCache() => true;
    }

    public struct RaycastHit { public Vector3 point, normal; public float distance; public Collider collider; public Transform transform => collider?.transform; }
    public struct Ray { public Vector3 origin, direction; public Ray(Vector3 o, Vector3 d) { origin = o; direction = d.normalized; } public Vector3 GetPoint(float d) => origin + direction * d; }
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);
        /// <summary>
        /// The default mask of -1 includes every layer, Ignore Raycast among them, unlike Unity,
        /// whose default mask skips that layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask = -1)
        {
            hit = RaycastAll(ray, maxDistance, layerMask).FirstOrDefault();
            return hit.collider != null;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -1) => Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -1) => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
        /// <summary>The active, enabled colliders whose bounds the ray crosses within maxDistance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var hits = new List<RaycastHit>();
            // Each collider is tested only by its axis-aligned bounds box and not by its shape, so
            // a sphere is hit at its box corners, unlike Unity.
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // The slab test: where the ray enters and leaves the box on each axis.
                Bounds b = c.bounds; float near = 0, far = maxDistance;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Math.Abs(ray.direction[i]) < 1e-9f) { if (ray.origin[i] < b.min[i] || ray.origin[i] > b.max[i]) near = far + 1; continue; }
                    float t1 = (b.min[i] - ray.origin[i]) / ray.direction[i], t2 = (b.max[i] - ray.origin[i]) / ray.direction[i];
                    near = Math.Max(near, Math.Min(t1, t2)); far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far) hits.Add(new RaycastHit { collider = c, distance = near, point = ray.GetPoint(near) });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }
    public static class GUILayout
    {
        /// <summary>
        /// Always false in this stub, unlike Unity, which returns true on the frame the button is
        /// clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] o) => false;
        public static void Label(string text, params GUILayoutOption[] o) { }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
    }
    public sealed class GUILayoutOption { }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static bool Button(Rect r, string text) => false;
        public static void Label(Rect r, string text) { }
        public static void Box(Rect r, string text) { }
    }

    // ---- attributes ----
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class SelectionBaseAttribute : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { public RuntimeInitializeOnLoadMethodAttribute() { } public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { } }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string m, string u) : base(m + " " + u) { } }
    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string m) { if (raiseExceptions) throw new AssertionException("Assertion failed.", m); Debug.LogError("Assertion failed. " + m); }
        public static void IsTrue(bool c, string m = null) { if (!c) Fail(m); }
        public static void IsFalse(bool c, string m = null) { if (c) Fail(m); }
        public static void IsNull<T>(T v, string m = null) where T : class { if (!(v is Object o ? o == null : v == null)) Fail(m); }
        public static void IsNotNull<T>(T v, string m = null) where T : class { if (v is Object o ? o == null : v == null) Fail(m); }
        public static void AreEqual<T>(T a, T b, string m = null) { if (!EqualityComparer<T>.Default.Equals(a, b)) Fail(m); }
        public static void AreNotEqual<T>(T a, T b, string m = null) { if (EqualityComparer<T>.Default.Equals(a, b)) Fail(m); }
    }
}

namespace UnityEngine
{
    /// <summary>
    /// A Java object of the device. The stand-in has no Java VM: calls do nothing and give
    /// default values, a Java object answer being an empty object of its own.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => Answer<T>();
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>();
        public T GetStatic<T>(string fieldName) => Answer<T>();
        public void Dispose() { }
        static T Answer<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
