// Stand-in for Unity: the player loop. Engine is the stand-in's own API for the host and the tests
// (scenes, prefabs, one frame of 1/60 s, a reset); Application, Time, Screen, Input, Debug, LayerMask
// and Resources are Unity's static classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<Component> waiting = new List<Component>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static bool loading;
        static bool inFrame;
        static string nextLevel;

        public static void RegisterScene(string name, Action loader) { scenes[name] = loader; }

        // a prefab is kept out of the scene: Find does not see it and it gets no messages; its clones do
        public static void MakePrefab(GameObject go)
        {
            go.inScene = false;
            objects.Remove(go);
            components.RemoveAll(c => c.gameObject == go);
            foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
        }

        /// <summary>
        /// In this stub only Awake, Start and Update reach scripts, while Unity also sends
        /// FixedUpdate, LateUpdate, OnEnable and more. Rigidbodies step once per frame after all
        /// Updates, whereas Unity runs physics on its fixed step before Update.
        /// </summary>
        public static void Frame()
        {
            inFrame = true;
            Time.time += Time.deltaTime;
            Input.Advance();
            Component[] all = components.ToArray();
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.awoken && !b.started && b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (Component c in all)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.started && b.enabled && b.gameObject.activeInHierarchy) Send(b, "Update");
            }
            foreach (Component c in all)
            {
                if (c is Rigidbody && c.gameObject.activeInHierarchy) ((Rigidbody)c).Step(Time.deltaTime);
                if (c is AudioSource) ((AudioSource)c).Step(Time.deltaTime);
            }
            foreach (Object o in doomed.ToArray()) Kill(o);
            doomed.Clear();
            objects.RemoveAll(go => go.destroyed);
            components.RemoveAll(c => c.destroyed);
            inFrame = false;
            if (nextLevel != null)
            {
                string level = nextLevel;
                nextLevel = null;
                Load(level);
            }
        }

        public static void Reset()
        {
            objects.Clear();
            components.Clear();
            doomed.Clear();
            waiting.Clear();
            scenes.Clear();
            nextLevel = null;
            Time.time = 0;
            Input.Reset();
            Screen.SetResolution(1280, 720, false);
            Application.quitRequested = false;
        }

        internal static void LoadLevel(string name)
        {
            if (inFrame) nextLevel = name;
            else Load(name);
        }

        static void Load(string name)
        {
            foreach (GameObject go in objects)
                if (!go.transform.root.gameObject.keep) Kill(go);
            objects.RemoveAll(go => go.destroyed);
            components.RemoveAll(c => c.destroyed);
            loading = true;
            scenes[name]();
            loading = false;
            foreach (Component c in waiting.ToArray())
                if (!c.awoken && !c.destroyed && c.gameObject.activeInHierarchy) Awake(c);
            waiting.Clear();
        }

        internal static void Add(GameObject go)
        {
            go.inScene = true;
            objects.Add(go);
        }

        internal static void Added(Component c)
        {
            if (!c.gameObject.inScene || c is Transform) return;
            components.Add(c);
            if (c.gameObject.activeInHierarchy) Awake(c);
        }

        internal static void Awaken(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (!c.awoken) Awake(c);
            foreach (Transform child in go.transform.children.ToArray()) Awaken(child.gameObject);
        }

        static void Awake(Component c)
        {
            if (loading)
            {
                if (!waiting.Contains(c)) waiting.Add(c);
                return;
            }
            c.awoken = true;
            if (c is MonoBehaviour) Send(c, "Awake");
        }

        static void Send(Component c, string message)
        {
            MethodInfo m;
            if (!messages.TryGetValue((c.GetType(), message), out m))
            {
                m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                messages[(c.GetType(), message)] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Doom(Object o)
        {
            if (!doomed.Contains(o)) doomed.Add(o);
        }

        static void Kill(Object o)
        {
            GameObject go = o as GameObject;
            if ((object)go == null)
            {
                Component c = (Component)o;
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            if (go.destroyed) return;
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray()) Kill(child.gameObject);
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> created = new List<Component>();
            GameObject copy = Copy(src, null, map, created);
            copy.name = src.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            foreach (Component c in created) Added(c);
            return map[original];
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> created)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.tag;
            if (!src.activeSelf) go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform) ((RectTransform)go.transform).rect = ((RectTransform)src.transform).rect;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component clone = (Component)Activator.CreateInstance(c.GetType());
                clone.gameObject = go;
                go.components.Add(clone);
                created.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in src.transform.children) Copy(child.gameObject, go.transform, map, created);
            return go;
        }

        // engine components copy their whole state; scripts their public and [SerializeField] fields, as Unity serializes them;
        // arrays and collections are copied, not shared
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool script = t.Assembly != typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || script && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    object v = f.GetValue(from);
                    Object mapped;
                    if (v is Object && map.TryGetValue((Object)v, out mapped)) v = mapped;
                    else if (v is Array) v = ((Array)v).Clone();
                    else if (v is System.Collections.ICollection) v = Activator.CreateInstance(v.GetType(), v);
                    f.SetValue(to, v);
                }
            }
        }
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool quitRequested;

        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        /// <summary>
        /// Only a flag is set here, which Host's frame loop checks; a built Unity player shuts down
        /// instead.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every frame here is a fixed 1/60 s, and realtimeSinceStartup equals this game time. In
        /// Unity both follow the real clock.
        /// </summary>
        public static float deltaTime { get { return 1f / 60f; } }
        public static float realtimeSinceStartup { get { return time; } }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

        /// <summary>
        /// The fullscreen argument is ignored here, whereas Unity applies it.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    // the host sets the mouse and the keys; a frame reads them as Unity's Input does
    public static class Input
    {
        static Vector3 mouse;
        static Vector3 lastMouse;
        static Vector3 mouseDelta;
        static bool held;
        static bool wasHeld;
        static bool down;
        static bool up;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get { return mouse; } }

        public static void SetMousePosition(Vector3 position) { mouse = position; }
        public static void SetMouseButton(bool pressed) { held = pressed; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) keys.Add(key);
            else keys.Remove(key);
        }

        internal static void Advance()
        {
            mouseDelta = mouse - lastMouse;
            lastMouse = mouse;
            down = held && !wasHeld;
            up = !held && wasHeld;
            wasHeld = held;
            keysDown.Clear();
            foreach (KeyCode k in keys)
                if (!lastKeys.Contains(k)) keysDown.Add(k);
            lastKeys.Clear();
            lastKeys.UnionWith(keys);
        }

        internal static void Reset()
        {
            mouse = lastMouse = mouseDelta = Vector3.zero;
            held = wasHeld = down = up = false;
            keys.Clear();
            lastKeys.Clear();
            keysDown.Clear();
        }

        /// <summary>
        /// Only button 0 exists here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetKey(KeyCode key) { return lastKeys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKey(string name) { return GetKey((KeyCode)Enum.Parse(typeof(KeyCode), name, true)); }

        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse X") return mouseDelta.x * 0.1f;
            if (axisName == "Mouse Y") return mouseDelta.y * 0.1f;
            return 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }

    public static class LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            // Only the built-in layer names resolve here; Unity also knows layers named in the
            // project settings.
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// In this stub an asset is a .mat or .wav file in a Resources folder beside the
        /// executable, and a miss is cached as null. Unity loads assets built into the player.
        /// </summary>
        public static Object Load(string path)
        {
            Object asset;
            if (loaded.TryGetValue(path, out asset)) return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".mat")) asset = new Material(Path.GetFileName(path));
            else if (File.Exists(file + ".wav")) asset = new AudioClip(Path.GetFileName(path), File.ReadAllBytes(file + ".wav"));
            loaded[path] = asset;
            return asset;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Load(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
    }
}
