// Stand-in for UnityEngine.SceneManagement, Resources, Application, PlayerPrefs and Debug: a plain
// engine replacement written from src/'s callers. Scenes are built by the host (StandIn.SceneBuilders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool isLoaded => SceneManager.loaded.Contains(this);
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.LiveObjects().Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        private static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> operations = new List<(string, LoadSceneMode, bool, AsyncOperation)>();
        internal static Scene dontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad" };
        private static Scene active, loading;
        private static int nextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static void Reset()
        {
            loaded.Clear();
            operations.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            loading = default;
            active = new Scene { handle = ++nextHandle, name = "Untitled" };
            loaded.Add(active);
        }

        internal static Scene SceneForNewObjects() => loading.IsValid() ? loading : active;

        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            operations.Add((sceneName, mode, false, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            operations.Add((sceneName, LoadSceneMode.Single, true, op));
            return op;
        }

        private static void Unload(Scene scene)
        {
            foreach (GameObject go in scene.GetRootGameObjects()) Engine.DestroyNow(go);
            loaded.Remove(scene);
            sceneUnloaded?.Invoke(scene);
        }

        /// <summary>Runs the loads and unloads asked for since the last frame, at the start of this one.</summary>
        internal static void ProcessOperations()
        {
            var batch = operations.ToArray();
            operations.Clear();
            foreach (var (name, mode, unload, op) in batch)
            {
                if (unload)
                {
                    Scene scene = GetSceneByName(name);
                    if (scene.IsValid())
                    {
                        Unload(scene);
                        if (active == scene) active = loaded.FirstOrDefault();
                    }
                    op.isDone = true;
                    continue;
                }
                if (mode == LoadSceneMode.Single)
                    foreach (Scene s in loaded.ToArray()) Unload(s);
                var newScene = new Scene { handle = ++nextHandle, name = name };
                loaded.Add(newScene);
                if (mode == LoadSceneMode.Single || !active.IsValid()) active = newScene;
                Debug.Log($"Loading scene '{name}' ({mode})");
                loading = newScene;
                try
                {
                    // Scene content comes from host builder actions, not scene files, so a name
                    // with no builder loads as an empty scene, unlike Unity, which logs an error
                    // and loads nothing for a scene missing from the build settings.
                    if (StandIn.SceneBuilders.TryGetValue(name, out Action build)) Engine.Deferred(build);
                }
                finally { loading = default; }
                sceneLoaded?.Invoke(newScene, mode);
                op.isDone = true;
            }
        }
    }
}

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored, unlike Unity, which creates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4) { name = "UnityBlack" };
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite keeps only the texture and its name,
        /// unlike Unity, which cuts the sprite from that rect of the texture around that pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture?.name };
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> fileCache = new Dictionary<string, Object>();
        private static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };
        private static readonly string[] imageExtensions = { ".png", ".jpg" };

        internal static void Reset() { registered.Clear(); }

        private static string Root => Path.Combine(Application.dataPath, "Resources");

        private static Object FromFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string key = file + "|" + type.Name;
            if (fileCache.TryGetValue(key, out Object cached)) return cached;
            Object result = null;
            string name = Path.GetFileNameWithoutExtension(file);
            // Image files become empty 1x1 textures named after the file, and no pixels are read,
            // unlike Unity, which imports the image data.
            if (textExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset)))
                result = new TextAsset(File.ReadAllText(file)) { name = name };
            else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Sprite)))
                result = new Sprite { name = name, texture = new Texture2D(1, 1) { name = name } };
            else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
                result = new Texture2D(1, 1) { name = name };
            return fileCache[key] = result;
        }

        private static Object Convert(Object o, Type type)
        {
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object o)) return Convert(o, type);
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string stem = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                if (Path.GetFileNameWithoutExtension(file) == stem)
                {
                    Object found = FromFile(file, type);
                    if (found != null) return found;
                }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type type)
        {
            var result = new List<Object>();
            string prefix = path.TrimEnd('/') + "/";
            result.AddRange(registered.Where(e => e.Key == path || e.Key.StartsWith(prefix)).OrderBy(e => e.Key, StringComparer.Ordinal)
                .Select(e => Convert(e.Value, type)).Where(x => x != null));
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    Object found = FromFile(file, type);
                    if (found != null) result.Add(found);
                }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Unity's LogType also has Assert and orders its members Error, Assert, Warning, Log,
    /// Exception, so from Warning on the numeric values here differ from Unity's.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        private static string dataPathValue;

        public static string dataPath => dataPathValue ??= FindAssets();
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath { get; internal set; } = DefaultFolder("persistent");
        public static string temporaryCachePath { get; internal set; } = DefaultFolder("cache");

        private static string DefaultFolder(string kind)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BririRel", kind);
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FindAssets()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources")))
                        return Path.Combine(d.FullName, "Assets").Replace('\\', '/');
            return Path.Combine(AppContext.BaseDirectory, "Assets");
        }

        public static void Quit() { StandIn.QuitRequested = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// This stub only logs the link, unlike Unity, which opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string loadedFrom;
        private static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    values = System.IO.File.Exists(File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        /// <summary>
        /// Every set rewrites the JSON file at once, unlike Unity, which keeps changes in memory
        /// until PlayerPrefs.Save or quitting.
        /// </summary>
        private static void Set(string key, object value) { Values[key] = value; System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(Values)); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && !(v is string) ? System.Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && !(v is string) ? System.Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        internal static void Reload() => values = null;
    }

    public static class Debug
    {
        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Console.WriteLine(prefix + text);
            // Log listeners always get an empty stack trace here, unlike Unity, which can supply
            // one.
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        /// <summary>
        /// The body is empty, so nothing is drawn, unlike Unity, which draws the line in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }
}
