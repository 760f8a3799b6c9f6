// Stand-in for the Unity engine: the frame loop, scenes, cloning, and the engine's static services
// (Time, Input, Screen, Application, Debug, PlayerPrefs, Resources, SystemInfo).
// The Engine class is the host side that the player (the start) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;
        static bool pendingAdditive;
        internal static int frame;
        public static bool QuitRequested { get; internal set; }
        public static string DataPath = AppContext.BaseDirectory;

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float due; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // A prefab: an asset outside the scene, only ever cloned.
        public static GameObject MakeAsset(GameObject go) { go.asset = true; return go; }

        public static IEnumerable<GameObject> SceneObjects => objects.Where(g => !g.destroyed && g.InScene);

        // Forgets every object, pending call and setting, for a fresh start.
        public static void Reset()
        {
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); invokes.Clear();
            pendingScene = null; frame = 0; Time.time = 0; QuitRequested = false;
            SetMouse(false, false, false, Vector3.zero);
        }

        public static void SetMouse(bool down, bool held, bool up, Vector3 position)
        {
            Input.down = down; Input.held = held; Input.up = up; Input.mousePosition = position;
        }

        public static void PressKey(KeyCode key) => Input.keysDown.Add(key);

        internal static void RequestScene(string name, bool additive)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("No scene named " + name);
            pendingScene = name; pendingAdditive = additive;
        }

        internal static bool Loading => pendingScene != null;

        public static void LoadScene(string name)
        {
            RequestScene(name, false);
            FinishSceneLoad();
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.gameObject.InScene && b.gameObject.activeInHierarchy && b.enabled;

        public static void Frame()
        {
            frame++;
            Time.time += Time.deltaTime;
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var b in behaviours.ToList())
                    if (!b.started && Runs(b)) { b.started = true; any = true; b.CallMessage("Start"); }
            }
            foreach (var b in behaviours.ToList())
                if (b.started && Runs(b)) b.CallMessage("Update");
            foreach (var b in behaviours.ToList())
                foreach (var c in b.coroutines.ToList())
                    if (!b.destroyed && c.lastFrame < frame && b.coroutines.Contains(c)) Step(b, c);
            foreach (var i in invokes.Where(i => i.due <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(i);
                if (!i.target.destroyed)
                    i.target.GetType().GetMethod(i.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(i.target, null);
            }
            foreach (var o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            FinishSceneLoad();
            Input.down = Input.up = false;
            Input.keysDown.Clear();
        }

        static void FinishSceneLoad()
        {
            if (pendingScene == null) return;
            string name = pendingScene;
            pendingScene = null;
            if (!pendingAdditive)
                foreach (var g in SceneObjects.Where(g => g.transform.parent == null && !g.dontDestroy).ToList()) DestroyNow(g);
            scenes[name]();
        }

        internal static void Step(MonoBehaviour b, Coroutine c)
        {
            c.lastFrame = frame;
            if (c.routine.Current is WWW www && !www.isDone) return;
            if (!c.routine.MoveNext()) b.coroutines.Remove(c);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (var c in g.components.ToList()) DestroyNow(c);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                c.destroyed = true;
                if (c is MonoBehaviour b) { b.StopAllCoroutines(); behaviours.Remove(b); }
                if (!(c is Transform)) c.gameObject.components.Remove(c);
            }
        }

        internal static GameObject RootOf(Object o)
        {
            Transform t = o is GameObject g ? g.transform : ((Component)o).transform;
            while (t.parent != null) t = t.parent;
            return t.gameObject;
        }

        // Instantiate: clones the hierarchy, copies each component's public fields (engine components:
        // their own state) and points references into the original hierarchy at the matching clones.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            if (position.HasValue) { copy.transform.position = position.Value; copy.transform.rotation = rotation.Value; }
            if (copy.InScene)
                foreach (var b in copy.transform.GetComponentsInHierarchy<MonoBehaviour>())
                    if (b.enabled && b.gameObject.activeInHierarchy) b.CallMessage("OnEnable");
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { layer = source.layer, activeSelfValue = source.activeSelfValue };
            map[source] = g;
            map[source.transform] = g.transform;
            if (parent != null) g.transform.parent = parent;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.owner = g;
                g.components.Add(n);
                if (n is MonoBehaviour b) behaviours.Add(b);
                map[c] = n;
            }
            foreach (var child in source.transform.children) CopyHierarchy(child.gameObject, g.transform, map);
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabled = fb.enabled;
            bool engineType = from.GetType().Assembly == typeof(Engine).Assembly;
            var fields = engineType
                ? AllFields(from.GetType())
                : from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var f in fields.Where(f => !f.IsNotSerialized && !f.IsInitOnly))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var mapped)) return mapped;
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Each frame adds exactly 1/60 s here, while Unity's deltaTime is the measured length of
        /// the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    /// <summary>
    /// Only three key codes exist here, while Unity's KeyCode has a member for each key and button.
    /// </summary>
    public enum KeyCode { None, Escape, S }

    public static class Input
    {
        internal static bool down, held, up;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// Counts one touch whenever any mouse flag is set, while Unity counts real touches and
        /// gives 0 for a plain mouse.
        /// </summary>
        public static int touchCount => down || held || up ? 1 : 0;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && (down || held);
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size and dpi are fixed here, while Unity reports those of the actual display.
        /// </summary>
        public static int width => 720;
        public static int height => 1280;
        public static float dpi => 320;
    }

    public enum RuntimePlatform { Android, IPhonePlayer, OSXEditor, OSXPlayer }
    public enum SystemLanguage { English, German, Japanese }

    public static class Application
    {
        /// <summary>
        /// The platform comes from UNITY_PLATFORM and is Android when that is unset or unknown,
        /// while Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.Android;

        public static SystemLanguage systemLanguage
        {
            get
            {
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                return lang.StartsWith("de") ? SystemLanguage.German : lang.StartsWith("ja") ? SystemLanguage.Japanese : SystemLanguage.English;
            }
        }

        public static string dataPath => Engine.DataPath;
        public static bool isLoadingLevel => Engine.Loading;
        public static void LoadLevel(string name) => Engine.RequestScene(name, false);
        public static void LoadLevelAdditive(string name) => Engine.RequestScene(name, true);
        /// <summary>
        /// Only prints the URL, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open URL: " + url + " (no browser or store here)");
        public static void Quit() => Engine.QuitRequested = true;
        /// <summary>
        /// Only prints a note, while Unity writes an image file.
        /// </summary>
        public static void CaptureScreenshot(string file, int superSize = 0) =>
            Console.WriteLine("screenshot " + file + ": no picture was taken (nothing is drawn)");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class SystemInfo
    {
        public static string deviceModel => "stand-in device";
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> values = new Dictionary<string, int>();
        static string file;

        // Host side: a file keeps the values between runs; null keeps them in memory only.
        public static void UseFile(string path)
        {
            file = path;
            values.Clear();
            if (path != null && File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Select(l => l.Split('=')).Where(p => p.Length == 2))
                    values[line[0]] = int.Parse(line[1]);
        }

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out int v) ? v : defaultValue;
        /// <summary>
        /// Only integer values exist here, and every change writes the file at once, while Unity
        /// saves on quit or on PlayerPrefs.Save.
        /// </summary>
        public static void SetInt(string key, int value) { values[key] = value; Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }

        static void Save()
        {
            if (file != null) File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Only .xml or .txt files under dataPath/Resources are found here, as a TextAsset, or null
        /// otherwise, while Unity loads assets built into the player.
        /// </summary>
        public static Object Load(string path)
        {
            foreach (var ext in new[] { ".xml", ".txt" })
            {
                string file = Path.Combine(Application.dataPath, "Resources", path + ext);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            return null;
        }
    }
}
