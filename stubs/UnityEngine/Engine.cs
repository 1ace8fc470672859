// Stand-in for the Unity engine's player loop and its static services (Time, Application, Debug,
// Resources, Input, Screen, GL, GUIUtility, Random). One Engine.Frame() call runs one frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool loadingTemplate;
        public static bool quit;

        public static IEnumerable<GameObject> roots {
            get { return objects.Where(o => o.transform.parent == null && o.hideFlags == HideFlags.None).ToList(); }
        }

        /// <summary>
        /// Only Start, Update, coroutine steps and the main camera's OnPostRender run here. Unity
        /// also calls FixedUpdate, LateUpdate and its other per-frame messages.
        /// </summary>
        public static void Frame() {
            Time.frameCount++;
            // Every frame counts as exactly 1/30 of a second, unlike Unity, which measures the
            // real time between frames.
            Time.unscaledDeltaTime = 1f / 30;
            Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            GL.primitives.Clear();
            StartPending();
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var co in coroutines.ToList())
                if (co.frame < Time.frameCount && !Step(co)) coroutines.Remove(co);
            // Objects made during Update or a coroutine step start before the frame is rendered.
            StartPending();
            var cam = Camera.main;
            if (cam != null)
                foreach (var b in behaviours.Where(b => b.gameObject == cam.gameObject && b.isActiveAndEnabled).ToList())
                    Call(b, "OnPostRender");
            while (destroyQueue.Count > 0) {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            Input.scrollWheel = 0;
        }

        private static void StartPending() {
            List<Behaviour> pending;
            while ((pending = behaviours.Where(b => b.awoken && !b.started && b.isActiveAndEnabled).ToList()).Count > 0)
                foreach (var b in pending) {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Call(b, "Start");
                }
        }

        internal static bool Step(Coroutine co) {
            if (!co.owner || !co.owner.gameObject.activeInHierarchy) return false;
            try {
                return co.routine.MoveNext();
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                return false;
            }
        }

        private static void DestroyNow(Object obj) {
            if (!obj) return;
            if (obj is GameObject go) {
                // Only OnDisable is sent here, while Unity also sends OnDestroy to a destroyed
                // object's behaviours.
                foreach (var b in Behaviours(go).Where(b => b.isActiveAndEnabled).ToList()) Call(b, "OnDisable");
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                MarkDestroyed(go);
            } else if (obj is Component c) {
                if (c is Behaviour b && b.isActiveAndEnabled) Call(b, "OnDisable");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                behaviours.Remove(c as Behaviour);
            }
        }

        private static void MarkDestroyed(GameObject go) {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components) {
                c.destroyed = true;
                behaviours.Remove(c as Behaviour);
            }
            foreach (var child in go.transform.children.ToList()) MarkDestroyed(child.gameObject);
        }

        internal static IEnumerable<Behaviour> Behaviours(GameObject go) {
            foreach (var c in go.components) if (c is Behaviour b && !b.destroyed) yield return b;
            foreach (var child in go.transform.children.ToList())
                foreach (var b in Behaviours(child.gameObject)) yield return b;
        }

        internal static void Awake(Behaviour b) {
            if (b.awoken) return;
            b.awoken = true;
            Call(b, "Awake");
            if (b.isActiveAndEnabled) Call(b, "OnEnable");
        }

        internal static void AwakeAll(GameObject go) {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) if (c is Behaviour b) Awake(b);
            foreach (var child in go.transform.children.ToList()) AwakeAll(child.gameObject);
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Finds a message method by name on the type and its bases, public or not.
        internal static void Call(object target, string name) {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var method)) {
                for (var t = key.Item1; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            if (method == null) return;
            try {
                method.Invoke(target, null);
            } catch (TargetInvocationException e) {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        internal static GameObject Clone(GameObject source) {
            var copy = CloneTree(source, null);
            copy.name = source.name + "(Clone)";
            AwakeAll(copy);
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Transform parent) {
            var copy = new GameObject(source.name);
            copy.activeSelfValue = source.activeSelfValue;
            copy.hideFlags = source.hideFlags;
            if (parent != null) {
                copy.transform.parentValue = parent;
                parent.children.Add(copy.transform);
            }
            copy.transform.CopyFrom(source.transform);
            foreach (var c in source.components.Skip(1)) {
                var added = copy.AddComponent(c.GetType(), false);
                if (c.GetType().Assembly == typeof(Engine).Assembly) added.CopyFrom(c);
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, copy.transform);
            return copy;
        }

        // Reads a prefab description: one line per object, two spaces of indent per level,
        // "Name: TypeName TypeName[material, material] ...".
        internal static GameObject LoadTemplate(string file) {
            loadingTemplate = true;
            try {
                var stack = new List<GameObject>();
                GameObject root = null;
                foreach (var raw in File.ReadAllLines(file)) {
                    if (raw.Trim().Length == 0) continue;
                    int depth = (raw.Length - raw.TrimStart(' ').Length) / 2;
                    var line = raw.Trim();
                    int colon = line.IndexOf(':');
                    var name = colon < 0 ? line : line.Substring(0, colon);
                    var go = new GameObject(name);
                    if (depth == 0) root = go;
                    else go.transform.SetParent(stack[depth - 1].transform, false);
                    if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                    stack.Add(go);
                    var rest = colon < 0 ? "" : line.Substring(colon + 1);
                    foreach (var spec in SplitTypes(rest)) {
                        int bracket = spec.IndexOf('[');
                        var typeName = bracket < 0 ? spec : spec.Substring(0, bracket);
                        var type = FindType(typeName);
                        if (type == null) throw new UnityException("Unknown type " + typeName + " in " + file);
                        var c = go.AddComponent(type, false);
                        if (bracket >= 0 && c is Renderer r)
                            r.sharedMaterials = spec.Substring(bracket + 1).TrimEnd(']').Split(',')
                                .Select(m => new Material(m.Trim())).ToArray();
                    }
                }
                return root;
            } finally {
                loadingTemplate = false;
            }
        }

        private static IEnumerable<string> SplitTypes(string text) {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++) {
                if (i == text.Length || (text[i] == ' ' && depth == 0)) {
                    var part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0) yield return part;
                    start = i + 1;
                } else if (text[i] == '[') depth++;
                else if (text[i] == ']') depth--;
            }
        }

        internal static Type FindType(string name) {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var type in assembly.GetTypes())
                    if ((type.Name == name || type.FullName == name) && typeof(Component).IsAssignableFrom(type)) return type;
            return null;
        }
    }

    public static class Time {
        public static float time;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public static class Application {
        /// <summary>
        /// Always LinuxPlayer, unlike Unity, which reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static void Quit() { Engine.quit = true; }
    }

    public static class Debug {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class Resources {
        private static readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        public static Object Load(string path) {
            if (!loaded.TryGetValue(path, out var template)) {
                var file = Path.Combine(Application.dataPath, "Resources", path + ".prefab");
                template = File.Exists(file) ? Engine.LoadTemplate(file) : null;
                if (template != null) template.name = Path.GetFileName(path);
                loaded[path] = template;
            }
            return template;
        }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    /// <summary>
    /// Only eight keys exist here, while Unity's KeyCode has a value for every key and mouse
    /// button.
    /// </summary>
    public enum KeyCode { A, D, F, R, S, V, W, LeftShift }

    public static class Input {
        public static Vector3 mousePosition;
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static readonly bool[] buttons = new bool[3];
        public static float scrollWheel;

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        /// <summary>
        /// Any axis but the scroll wheel gives 0 here, unlike Unity, which reads the axes set up in
        /// its Input Manager.
        /// </summary>
        public static float GetAxis(string axis) { return axis == "Mouse ScrollWheel" ? scrollWheel : 0; }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1280 by 720, unlike Unity, which reports the real window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    // The renderer is not rebuilt: each primitive of the frame is recorded for the start to print.
    public static class GL {
        public const int LINES = 1;
        public const int QUADS = 7;

        public class Primitive {
            public int mode;
            public UnityEngine.Color color;
            public List<Vector3> vertices = new List<Vector3>();
        }

        public static readonly List<Primitive> primitives = new List<Primitive>();
        private static Primitive current;
        private static UnityEngine.Color color = UnityEngine.Color.white;

        public static void Begin(int mode) { current = new Primitive { mode = mode, color = color }; }
        public static void Color(UnityEngine.Color c) { color = c; if (current != null) current.color = c; }
        public static void Vertex(Vector3 v) { current.vertices.Add(v); }
        public static void Vertex3(float x, float y, float z) { current.vertices.Add(new Vector3(x, y, z)); }
        public static void End() { primitives.Add(current); current = null; }
        /// <summary>
        /// These do nothing here, while Unity changes its GL matrices.
        /// </summary>
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
    }

    public static class GUIUtility {
        /// <summary>
        /// A plain field, unlike Unity, which reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    public static class Random {
        /// <summary>
        /// Seeded with 0, so every run gives the same sequence, whereas Unity seeds its generator
        /// differently each run.
        /// </summary>
        private static readonly System.Random random = new System.Random(0);
        /// <summary>
        /// Never returns 1, unlike Unity's Random.value, whose range includes 1.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
        public static int Range(int min, int max) { return random.Next(min, max); }
    }
}
