// Stand-in for Unity's player loop: the live-object registry and lifecycle calls (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy)
// driven by a host-side step; Time, Input and Debug.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<Component> all = new List<Component>();
        internal static bool prefabMode;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls a lifecycle method by name, private or public; an exception is logged and the caller goes on, as in Unity.
        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; info == null && t != typeof(Component) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, method)] = info;
            }
            try
            {
                info?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // A blank asset of a type, with a name.
        internal static Object Blank(Type type, string name)
        {
            if (type == typeof(GameObject))
            {
                return new GameObject(name);
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            var blank = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        internal static void Refresh(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Refresh(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        // Awake once the object is live; OnEnable/OnDisable when a behaviour's enabled-and-live state flips.
        internal static void Refresh(Component c)
        {
            if (!c.awoken && !c.dying && c.gameObject.Live)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            bool on = c is Behaviour b && b.enabledField && !c.dying && !c.destroyed && c.gameObject.Live;
            if (on != c.onEnabled)
            {
                c.onEnabled = on;
                Call(c, on ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Kill(Component c)
        {
            if (!c.dying)
            {
                c.dying = true;
                Refresh(c);
                if (c.awoken)
                {
                    Call(c, "OnDestroy");
                }
                c.destroyed = true;
                all.Remove(c);
            }
        }

        // OnDisable for the whole tree first, then OnDestroy.
        internal static void DestroyTree(GameObject go)
        {
            if (go.dying)
            {
                return;
            }
            var tree = new List<GameObject>();
            Collect(go, tree);
            tree.ForEach(g => g.dying = true);
            tree.ForEach(Refresh);
            foreach (GameObject g in tree)
            {
                g.components.ToArray().ForEach(Kill);
                g.destroyed = true;
            }
            go.transform.parentTransform?.children.Remove(go.transform);
        }

        private static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            go.transform.children.ForEach(child => Collect(child.gameObject, tree));
        }

        private static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
    }

    // Host side, not a Unity API: the plugin never calls it, the host example and tests do.
    public static class HostLoop
    {
        // One fixed step: Time advances, then Start (once), FixedUpdate, Update and LateUpdate of every live, enabled behaviour.
        public static void Step()
        {
            Time.time += Time.fixedDeltaTime;
            Input.BeginFrame();
            Component[] live = Engine.all.ToArray();
            foreach (string method in new[] { "Start", "FixedUpdate", "Update", "LateUpdate" })
            {
                foreach (Component c in live)
                {
                    if (c is MonoBehaviour b && b.onEnabled && !b.destroyed && b.started == (method != "Start"))
                    {
                        b.started = true;
                        Engine.Call(b, method);
                    }
                }
            }
            Input.EndFrame();
        }

        public static void Step(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Step();
            }
        }

        public static void PressKey(KeyCode key) => Input.pressed.Add(key);

        // Builds an asset: GameObjects created or instantiated inside are prefabs, which get no lifecycle calls until copied.
        public static T BuildPrefab<T>(Func<T> build)
        {
            bool was = Engine.prefabMode;
            Engine.prefabMode = true;
            try
            {
                return build();
            }
            finally
            {
                Engine.prefabMode = was;
            }
        }
    }

    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => fixedDeltaTime;
    }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() => down.Clear();
    }

    public static partial class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning:     Unity] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error  :     Unity] " + message);
        public static void LogException(Exception exception) => LogError(exception);
    }
}
