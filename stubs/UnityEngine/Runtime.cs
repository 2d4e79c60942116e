// Stand-in for the Unity engine's runtime services: Time, Debug, Application (with its settings
// read from environment variables), PlayerPrefs (a file in persistentDataPath), Resources (data files
// from the game's Resources folder, placeholder art, and the player's prefab table), SceneManager,
// JsonUtility (handed on to Json.NET), Screen, SystemInfo, Input (set by the player's commands),
// the asset types and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private static float scale = 1f;

        public static float deltaTime { get { return inFixedTimeStep ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get { return inFixedTimeStep ? fixedTime : frameTime; } }
        public static float unscaledTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        /// <summary>
        /// Gives the raw scaled frame delta, unlike Unity, where smoothDeltaTime is smoothed over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDelta; } }
        public static float timeSinceLevelLoad { get { return frameTime; } }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static bool inFixedTimeStep { get; internal set; }

        private static float frameDelta;
        private static float frameTime;

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }

        internal static void BeginFrame(float dt)
        {
            dt = Math.Min(dt, maximumDeltaTime);
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDelta = dt * scale;
            frameTime += frameDelta;
            frameCount++;
        }

        internal static void AdvanceFixed() { fixedTime += fixedDeltaTime; }

        internal static void Reset()
        {
            frameDelta = 0f;
            frameTime = 0f;
            fixedTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            scale = 1f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in a release build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        /// <summary>Where the log goes; the console by default.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        private static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            lock (typeof(Debug))
            {
                Output.WriteLine(prefix + message);
                Output.Flush();
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Text(message), null); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        public static void LogException(Exception exception) { LogException(exception, null); }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
            if (Environment.GetEnvironmentVariable("GAME_TRACE") == "1") Output.WriteLine(exception);
        }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Text(message), null); }
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = 18
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        private static string Setting(string name) { return Environment.GetEnvironmentVariable(name); }

        /// <summary>GAME_DATA_PATH, by default ~/.local/share/island-game.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Setting("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "island-game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }

        /// <summary>
        /// A fixed value in this stub, whatever the machine, unlike Unity, which reports the
        /// platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;

        /// <summary>GAME_VERSION, by default 1.0.1.</summary>
        public static string version { get { return Setting("GAME_VERSION") ?? "1.0.1"; } }
        public static string identifier { get { return "com.example.islandgame"; } }
        public static string productName { get { return "Island"; } }
        public static string companyName { get { return "Example"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }

        /// <summary>GAME_INTERNET: "none", "carrier" or "lan" (the default).</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                switch ((Setting("GAME_INTERNET") ?? "lan").ToLowerInvariant())
                {
                    case "none": return NetworkReachability.NotReachable;
                    case "carrier": return NetworkReachability.ReachableViaCarrierDataNetwork;
                    default: return NetworkReachability.ReachableViaLocalAreaNetwork;
                }
            }
        }

        /// <summary>GAME_LANGUAGE, a SystemLanguage name, by default English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                return Enum.TryParse(Setting("GAME_LANGUAGE") ?? "English", true, out SystemLanguage lang) ? lang : SystemLanguage.English;
            }
        }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.SendApplicationMessage("OnApplicationQuit");
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get { return 96f; } }
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed figure in this stub, unlike Unity, which reports the device's memory in
        /// megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceUniqueIdentifier { get { return "00000000000000000000000000000000"; } }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        /// <summary>
        /// Every Set writes the whole file to disk at once, whereas Unity keeps changes in memory
        /// until Save or quit.
        /// </summary>
        private static void Set(string key, object value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = value;
                Save();
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs))
            {
                Values.Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (typeof(PlayerPrefs))
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }

    public static class Resources
    {
        private static readonly List<(Regex pattern, Func<Match, Type, GameObject> factory)> prefabs = new List<(Regex, Func<Match, Type, GameObject>)>();
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The folder of the game's Resources: "Resources" beside the program.</summary>
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Adds a prefab to the table: a path pattern (a regular expression for the whole path) and its
        /// factory, which gets the match and the type asked for (GameObject, Object or a component type).</summary>
        public static void AddPrefab(string pattern, Func<Match, Type, GameObject> factory)
        {
            prefabs.Add((new Regex("^" + pattern + "$"), factory));
        }

        public static void AddPrefab(string pattern, Func<Match, GameObject> factory)
        {
            AddPrefab(pattern, (m, t) => factory(m));
        }

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (cache.TryGetValue(key, out Object cached) && cached) return cached;
            Object result = Find(path, systemTypeInstance);
            if (result != null) cache[key] = result;
            return result;
        }

        private static Object Find(string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                string file = DataFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                foreach (var (pattern, factory) in prefabs)
                {
                    Match m = pattern.Match(path);
                    if (!m.Success) continue;
                    GameObject prefab = Engine.CreateAsset(() => factory(m, type));
                    if (prefab == null) return null;
                    prefab.name = name;
                    if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
                    return prefab;
                }
                // Any path that matches no prefab pattern still gives a new object carrying a new
                // component of the asked type, unlike Unity, where Load returns null when no asset
                // exists at the path.
                if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    bool ui = typeof(Behaviour).IsAssignableFrom(type) && path.StartsWith("UI/");
                    return Engine.CreateAsset(() =>
                    {
                        var go = new GameObject(name, ui);
                        return go.AddComponent(type);
                    });
                }
                return null;
            }
            // Art types get a fresh placeholder named after the path for any path, unlike Unity,
            // which returns null for a missing asset.
            if (Inspector.IsArt(type))
            {
                Type t = type == typeof(Texture) ? typeof(Texture2D) : type;
                if (t.IsAbstract) return null;
                var asset = (Object)Inspector.NewInstance(t);
                asset.name = name;
                return asset;
            }
            return null;
        }

        private static string DataFile(string path)
        {
            string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(full)) return full;
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == file);
        }

        /// <summary>
        /// Unloads nothing here and leaves the cache as it is, whereas Unity frees assets that
        /// nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }

        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 64;
        public virtual int height { get; set; } = 64;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get { return new Texture2D { name = "white" }; } }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D();
        public Rect rect { get { return new Rect(0f, 0f, texture.width, texture.height); } }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get { return rect.size * 0.5f; } }
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)); } }

        /// <summary>
        /// The rect and pivot arguments are ignored, so the sprite always covers the whole texture
        /// with its pivot at the centre, unlike Unity, which uses the given rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture.name }; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material() { shader = new Shader { name = "Standard" }; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyState(source);
        }

        private void CopyState(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            renderQueue = source.renderQueue;
        }

        internal override Object CloneAsset() { return new Material(this); }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float f) ? f : 0f; }
        public void SetInt(string name, int value) { floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
        /// <summary>
        /// Always true in this stub, unlike Unity, which checks whether the shader declares the
        /// property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int samples { get { return (int)(length * frequency); } }
        public int frequency { get { return 44100; } }
        public int channels { get { return 2; } }
    }

    public static class JsonUtility
    {
        // The engine's JsonUtility writes and reads public fields and [SerializeField] fields only.
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Dictionaries and a top-level array are still written and read by Json.NET here,
                // whereas Unity's JsonUtility does not serialize dictionaries or a top-level
                // array.
                return Inspector.SerializedFields(objectType, null).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = CultureInfo.InvariantCulture,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

        public static object FromJson(string json, Type type) { return JsonConvert.DeserializeObject(json, type, settings); }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get { return position; } }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    // The pointer and keys are set by the player program (its typed commands) or by tests; each frame
    // turns what was set into the engine's per-frame view (button down/up edges, touches).
    public static class Input
    {
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] previousButtons = new bool[3];
        private static readonly bool[] downThisFrame = new bool[3];
        private static readonly bool[] upThisFrame = new bool[3];
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly bool[] pendingPress = new bool[3];
        private static readonly bool[] pendingRelease = new bool[3];
        private static Vector3 pointer;
        private static Vector3 previousPointer;
        private static float pendingScroll;
        private static float scroll;
        private static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get { return pointer; } }
        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, scroll); } }
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool anyKey { get { return buttons.Any(b => b) || keysDown.Count > 0; } }
        public static bool anyKeyDown { get { return downThisFrame.Any(b => b) || keysDown.Count > 0; } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touchList.Length) throw new ArgumentException("Index out of bounds.");
            return touchList[index];
        }

        public static bool GetMouseButton(int button) { return buttons[button] || upThisFrame[button] && downThisFrame[button]; }
        public static bool GetMouseButtonDown(int button) { return downThisFrame[button]; }
        public static bool GetMouseButtonUp(int button) { return upThisFrame[button]; }
        /// <summary>
        /// A pressed key lasts one frame only, so GetKey matches GetKeyDown, unlike Unity, where
        /// GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Always false in this stub, unlike Unity, where it is true in the frame a key is
        /// released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only the Cancel button, tied to Escape, is known; every other name gives false, unlike
        /// Unity, which reads the Input Manager's buttons.
        /// </summary>
        public static bool GetButtonDown(string name) { return name == "Cancel" && keysDown.Contains(KeyCode.Escape); }

        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse ScrollWheel") return scroll;
            if (axisName == "Mouse X") return (pointer.x - previousPointer.x) * 0.1f;
            if (axisName == "Mouse Y") return (pointer.y - previousPointer.y) * 0.1f;
            return 0f;
        }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        /// <summary>Moves the pointer to screen coordinates (pixels, origin bottom left).</summary>
        public static void SetPointer(Vector2 position) { pointer = new Vector3(position.x, position.y, 0f); }

        /// <summary>Presses (true) or releases (false) a mouse button at the next frame.</summary>
        public static void SetButton(int button, bool down)
        {
            if (down) pendingPress[button] = true;
            else pendingRelease[button] = true;
        }

        /// <summary>Scrolls the mouse wheel by the given amount in the next frame.</summary>
        public static void Scroll(float amount) { pendingScroll += amount; }

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) { pendingKeys.Add(key); }

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                previousButtons[i] = buttons[i];
                downThisFrame[i] = pendingPress[i] && !buttons[i];
                if (pendingPress[i]) buttons[i] = true;
                upThisFrame[i] = pendingRelease[i] && (buttons[i] || downThisFrame[i]);
                if (pendingRelease[i]) buttons[i] = false;
                pendingPress[i] = false;
                pendingRelease[i] = false;
            }
            keysDown.Clear();
            foreach (KeyCode k in pendingKeys) keysDown.Add(k);
            pendingKeys.Clear();
            scroll = pendingScroll;
            pendingScroll = 0f;

            Vector2 delta = pointer - previousPointer;
            // The left button is turned into one finger touch, unlike Unity on a desktop, where
            // the mouse produces no touches.
            if (downThisFrame[0] || buttons[0] || upThisFrame[0])
            {
                TouchPhase phase = downThisFrame[0] ? TouchPhase.Began : upThisFrame[0] ? TouchPhase.Ended
                    : delta.sqrMagnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary;
                touchList = new[] { new Touch { fingerId = 0, position = pointer, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1, phase = phase } };
            }
            else
            {
                touchList = new Touch[0];
            }
            previousPointer = pointer;
        }

        internal static void Reset()
        {
            Array.Clear(buttons, 0, 3);
            Array.Clear(pendingPress, 0, 3);
            Array.Clear(pendingRelease, 0, 3);
            keysDown.Clear();
            pendingKeys.Clear();
            touchList = new Touch[0];
        }
    }

    public class TouchScreenKeyboard
    {
        public static bool visible { get; set; }
        public static bool isSupported { get { return false; } }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return true; } }

        public GameObject[] GetRootGameObjects()
        {
            return Engine.SceneObjects().Where(g => g.transform.parent == null).ToArray();
        }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static int sceneCount;

        /// <summary>
        /// Always the same scene in this stub, unlike Unity, which returns the scene actually
        /// loaded.
        /// </summary>
        public static Scene GetActiveScene() { return new Scene { name = "Main", buildIndex = 0 }; }

        /// <summary>
        /// Index, name and mode are ignored in this stub, unlike Unity, which loads the scene asked
        /// for and keeps the current one only in Additive mode.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestSceneLoad(); }
        public static void LoadScene(string sceneName) { Engine.RequestSceneLoad(); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Engine.RequestSceneLoad(); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestSceneLoad(); }
    }
}
