// Stand-in for the engine's static services: Time, Input (fed by the host program), Cursor, Debug
// (to the console), Application, PlayerPrefs (a file), JsonUtility (fields only), Resources (a
// folder beside the program), LayerMask (the project's layer settings) and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime, unscaledDeltaTime, time, realtimeSinceStartup, timeScale = 1f;
        public static int frameCount;
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0f; timeScale = 1f; frameCount = 0; }
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt; realtimeSinceStartup += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
    }

    public enum KeyCode
    {
        None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>The keys, buttons and axes of this frame; the host program sets them.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> oneFrameAxes = new HashSet<string>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        /// <summary>The key goes down for one frame and is released after it.</summary>
        public static void Press(KeyCode key) { Hold(key); taps.Add(key); }
        public static void Hold(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void SetAxis(string axisName, float value, bool oneFrame = false)
        {
            axes[axisName] = value;
            if (oneFrame) oneFrameAxes.Add(axisName);
        }

        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in taps) Release(k);
            taps.Clear();
            foreach (var a in oneFrameAxes) axes.Remove(a);
            oneFrameAxes.Clear();
        }

        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); taps.Clear(); axes.Clear(); oneFrameAxes.Clear(); }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(object message, LogType type)
        {
            string text = type == LogType.Log ? $"{message}" : $"{type}: {message}";
            Console.WriteLine(text);
            Application.logMessageReceived?.Invoke($"{message}", "", type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmashGame");

        /// <summary>The save folder; a test may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; PlayerPrefs.Reload(); }
        }

        public static bool isQuitting { get; internal set; }

        public static void Quit()
        {
            foreach (var go in Engine.Objects.ToList())
                foreach (var b in go.components.OfType<Behaviour>().Where(b => b.awoken)) Engine.Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            isQuitting = true;
        }
    }

    /// <summary>Kept in a file under persistentDataPath, so a saved value is there at the next start.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Values => values ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
            : new Dictionary<string, object>();

        internal static void Reload() => values = null;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => HasKey(key) ? Convert.ToString(Values[key]) : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => HasKey(key) ? Convert.ToInt32(Values[key]) : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    /// <summary>Serialises fields only, public or [SerializeField], as the engine does.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            // The engine writes a DateTime by its fields too, and none of them is public, so its
            // value is lost.
            protected override JsonContract CreateContract(Type objectType) =>
                objectType == typeof(DateTime) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };
        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static class Resources
    {
        /// <summary>Finds the asset in the Resources folder shipped beside the program.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, Path.GetFileName(path) + ".*").Any()) return null;
            return new T { name = Path.GetFileName(path) };
        }
    }

    public struct LayerMask
    {
        static Dictionary<string, int> layers;
        static Dictionary<string, int> Layers => layers ??= JsonConvert.DeserializeObject<Dictionary<string, int>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.json")));

        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out int layer) ? layer : -1;
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene { public string name; }

    public class AsyncOperation
    {
        public float progress;
        bool allow = true;
        internal string scene;

        /// <summary>While false, the load stops at 0.9; once true, the scene loads at the end of the frame.</summary>
        public bool allowSceneActivation
        {
            get => allow;
            set { allow = value; if (value) SceneManager.LoadScene(scene); else Engine.PendingScene = null; }
        }
    }

    public static class SceneManager
    {
        internal static string activeSceneName;
        public static Scene GetActiveScene() => new Scene { name = activeSceneName };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Engine.PendingScene = (sceneName, null);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation { scene = sceneName, progress = 0.9f };
        }
    }
}
