// Stand-in for the Unity engine's player loop, which the host drives: scene loading with the
// host's builders, one frame at a time in Unity's message order, the OnMouseDown pick, and the
// static services that the game calls (Time, Application, Screen, Debug, Input, GUILayout).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// The scenes by build index, each with its name and the host's builder.
        /// </summary>
        public static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static int pendingLevel = -1;
        private static bool building;
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        /// <summary>
        /// A prefab: an object that is never in the scene and gets no messages, only copied.
        /// </summary>
        public static GameObject Asset(string name)
        {
            GameObject go = new GameObject(name);
            go.asset = true;
            return go;
        }

        /// <summary>
        /// One frame: Start for what has not started, Update, the OnMouseDown pick, animations and
        /// sounds, LateUpdate, OnGUI, then a scene load asked for during the frame.
        /// </summary>
        public static void Step()
        {
            Time.realtimeSinceStartup += Time.deltaTime;
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour && Live(c) && !c.started)
                {
                    c.started = true;
                    Call((MonoBehaviour)c, "Start");
                }
            }
            Send("Update");
            if (Input.GetMouseButtonDown(0))
            {
                MonoBehaviour picked = Pick(Input.mousePosition);
                if (picked != null)
                {
                    Call(picked, "OnMouseDown");
                }
            }
            foreach (Component c in components.ToList())
            {
                if (Live(c))
                {
                    c.Tick();
                }
            }
            Send("LateUpdate");
            GUILayout.boxes.Clear();
            Send("OnGUI");
            if (pendingLevel >= 0)
            {
                Load(pendingLevel);
            }
            Input.EndFrame();
            Prune();
        }

        /// <summary>
        /// Destroys every object, kept ones too, and sets the clock back, for a new start.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                Destroy(go);
            }
            Prune();
            pendingLevel = -1;
            Time.realtimeSinceStartup = 0;
            Input.EndFrame();
        }

        private static void Load(int index)
        {
            pendingLevel = -1;
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null && !go.kept)
                {
                    Destroy(go);
                }
            }
            Prune();
            Application.loadedLevel = index;
            building = true;
            scenes[index].Value();
            building = false;
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null)
                {
                    Wake(go);
                }
            }
        }

        /// <summary>
        /// The first behaviour with OnMouseDown whose 1 x 1 square on the ground lies under the
        /// mouse, seen through Camera.main.
        /// </summary>
        public static MonoBehaviour Pick(Vector3 mouse)
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                return null;
            }
            Vector3 near = cam.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, 1));
            Vector3 ray = cam.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, 2)) - near;
            Vector3 ground = near - ray * (near.y / ray.y);
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour && Live(c) && Find(c.GetType(), "OnMouseDown") != null
                    && Mathf.Abs(c.transform.position.x - ground.x) <= 0.5f && Mathf.Abs(c.transform.position.z - ground.z) <= 0.5f)
                {
                    return (MonoBehaviour)c;
                }
            }
            return null;
        }

        internal static bool Live(Component c)
        {
            Behaviour behaviour = c as Behaviour;
            return !c.destroyed && (behaviour == null || behaviour.enabled) && c.gameObject.activeInHierarchy && !c.gameObject.root.asset
                && (!(c is MonoBehaviour) || c.awoken);
        }

        private static void Send(string message)
        {
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour && Live(c))
                {
                    Call((MonoBehaviour)c, message);
                }
            }
        }

        /// <summary>
        /// Awake, once, for each behaviour of this object and its children that is active in the
        /// scene. While the host builds a scene, it waits until the builder returns.
        /// </summary>
        internal static void Wake(GameObject go)
        {
            if (building || go.root.asset || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour && !c.awoken)
                {
                    c.awoken = true;
                    Call((MonoBehaviour)c, "Awake");
                }
            }
            foreach (Transform child in go.transform)
            {
                Wake(child.gameObject);
            }
        }

        internal static void Destroy(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            foreach (Transform child in go.transform)
            {
                Destroy(child.gameObject);
            }
            go.destroyed = true;
            go.transform.Attach(null);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c.awoken)
                {
                    Call((MonoBehaviour)c, "OnDestroy");
                }
            }
        }

        private static void Prune()
        {
            objects.RemoveAll(go => go.destroyed);
            components.RemoveAll(c => c.destroyed);
        }

        /// <summary>
        /// Calls a message by name, private or public; an exception is logged, as Unity does.
        /// </summary>
        internal static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = Find(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            string key = type.FullName + "." + message;
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            return method;
        }
    }

    public static class Time
    {
        public static readonly float deltaTime = 1f / 30;
        public static float realtimeSinceStartup;
    }

    public static class Application
    {
        public static string dataPath;

        public static int loadedLevel { get; internal set; }

        /// <summary>
        /// The load happens at the end of the frame.
        /// </summary>
        public static void LoadLevel(string name)
        {
            LoadLevel(Engine.scenes.FindIndex(s => s.Key == name));
        }

        public static void LoadLevel(int index)
        {
            Engine.pendingLevel = index;
        }
    }

    public static class Screen
    {
        public const int width = 800;
        public const int height = 600;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        D,
        I,
        R,
        S,
        F1,
        F2,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        KeypadPlus,
        KeypadMinus,
    }

    /// <summary>
    /// The input of the coming frames, as the host presses, holds and clicks.
    /// </summary>
    public static class Input
    {
        private static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        private static readonly List<KeyCode> pressed = new List<KeyCode>();
        private static bool clicked;

        public static Vector3 mousePosition;

        /// <summary>
        /// Holds a key for the next frames; it goes down on the first.
        /// </summary>
        public static void Hold(KeyCode key, int frames)
        {
            held[key] = frames;
            pressed.Add(key);
        }

        /// <summary>
        /// Mouse button 0 at this pixel, counted from the bottom left, for the next frame.
        /// </summary>
        public static void Click(float x, float y)
        {
            mousePosition = new Vector3(x, y, 0);
            clicked = true;
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            clicked = false;
            foreach (KeyCode key in held.Keys.ToList())
            {
                if (--held[key] <= 0)
                {
                    held.Remove(key);
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.ContainsKey(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && clicked;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && clicked;
        }
    }

    /// <summary>
    /// Keeps the boxes of the last OnGUI for the host to show; the layout calls place nothing.
    /// </summary>
    public static class GUILayout
    {
        public static readonly List<string> boxes = new List<string>();

        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Box(string text)
        {
            boxes.Add(text);
        }
    }
}
