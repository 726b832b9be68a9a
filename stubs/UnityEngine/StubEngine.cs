// Stand-in for the Unity engine's player loop, as the host's part drives it: physics steps,
// Update, the IMGUI events and the end-of-frame destroys, with messages sent by reflection in
// creation order. Also Time, Screen and the keyboard input of one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class StubEngine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool clickPending;
        private static float physicsDebt;

        // The other stand-ins add their static resets here, so one Reset leaves a clean game.
        internal static event System.Action ResetStatics;

        // Host: where the mouse is, in screen pixels from the top-left corner.
        public static Vector2 MousePosition { get; set; }

        // Host: destroys every object and clears time, input and the screen record.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.transform == null || go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            gameObjects.Clear();
            components.Clear();
            pendingDestroys.Clear();
            keysDown.Clear();
            clickPending = false;
            MousePosition = Vector2.zero;
            physicsDebt = 0f;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            GUIState.ClearRecord();
            ResetStatics?.Invoke();
        }

        // Host: the key is held down during the next frame.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        // Host: the next frame carries a left mouse-down at this screen point.
        public static void Click(Vector2 screenPoint)
        {
            MousePosition = screenPoint;
            clickPending = true;
        }

        // Host: frames of one physics step each until that much game time has passed.
        public static void Wait(float seconds)
        {
            int frames = Mathf.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime));
            for (int i = 0; i < frames; i++)
            {
                Frame(Time.fixedDeltaTime);
            }
        }

        // Host: one frame. Physics steps for the game time asked, then Update, then the GUI
        // events (a pending mouse-down, then Repaint, each after its Layout pass), then the
        // deferred destroys.
        public static void Frame(float seconds = 0.02f)
        {
            physicsDebt += seconds;
            while (physicsDebt >= Time.fixedDeltaTime - 1e-5f)
            {
                physicsDebt -= Time.fixedDeltaTime;
                Time.time += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
            }
            Time.deltaTime = seconds;
            Time.unscaledDeltaTime = seconds;
            SendAll("Update");

            if (clickPending)
            {
                clickPending = false;
                GuiEvent(EventType.MouseDown);
            }
            GUIState.ClearRecord();
            GuiEvent(EventType.Repaint);

            keysDown.Clear();
            // An OnDestroy may destroy more; those go in the same frame.
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        private static void GuiEvent(EventType type)
        {
            foreach (Component component in Live())
            {
                MethodInfo onGui = Find(component.GetType(), "OnGUI");
                if (onGui == null)
                {
                    continue;
                }
                foreach (EventType pass in new[] { EventType.Layout, type })
                {
                    GUIState.BeginOnGUI(pass, MousePosition);
                    try
                    {
                        Invoke(component, onGui);
                    }
                    finally
                    {
                        GUIState.EndOnGUI();
                    }
                }
            }
        }

        // Live, active and enabled MonoBehaviours, in creation order; a copy, so components
        // added during a pass get their messages from the next one.
        private static List<Component> Live()
        {
            components.RemoveAll(c => c.destroyed);
            return components.FindAll(c => c is MonoBehaviour b && b.enabled && c.gameObject.activeInHierarchy);
        }

        private static void SendAll(string message)
        {
            foreach (Component component in Live())
            {
                if (!component.destroyed)
                {
                    Send(component, message);
                }
            }
        }

        internal static void Awake(Component component)
        {
            if (!component.gameObject.prefab)
            {
                Send(component, "Awake");
            }
        }

        private static void Send(Component component, string message)
        {
            MethodInfo method = Find(component.GetType(), message);
            if (method != null)
            {
                Invoke(component, method);
            }
        }

        private static void Invoke(Component component, MethodInfo method)
        {
            // As in the engine, an exception in one message is logged and the loop goes on.
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"Exception in {component.GetType().Name}.{method.Name}: {e.InnerException}");
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(Component); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            return method;
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.components.ToArray())
                {
                    if (!go.prefab)
                    {
                        Send(component, "OnDestroy");
                    }
                    component.destroyed = true;
                }
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                if (!component.gameObject.prefab)
                {
                    Send(component, "OnDestroy");
                }
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else if (!(obj is Transform))
            {
                obj.destroyed = true;
            }
        }

        // A prefab: an object outside the scene. Its components get no messages and scene loads
        // leave it; Instantiate makes a live copy.
        internal static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, true);
            go.Attach(new Transform());
            return go;
        }

        // A scene change: every live root object not kept by DontDestroyOnLoad goes at once.
        internal static void LoadScene()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
        }

        // Clones a hierarchy; references inside it are pointed at the clone, arrays and lists
        // are copied, and each cloned component then gets Awake.
        internal static GameObject Clone(GameObject original, Dictionary<object, object> map)
        {
            map = map ?? new Dictionary<object, object>();
            GameObject copy = CloneShell(original, null, map);
            foreach (object clone in new List<object>(map.Values))
            {
                if (clone is Component component && !(clone is Transform))
                {
                    Remap(component, map);
                }
            }
            foreach (object clone in new List<object>(map.Values))
            {
                if (clone is Component component)
                {
                    Awake(component);
                }
            }
            return copy;
        }

        private static GameObject CloneShell(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name, false);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            foreach (Component component in original.components)
            {
                var clone = (Component)component.MemberwiseCloneComponent();
                clone.destroyed = false;
                if (clone is Transform t)
                {
                    t.children = new List<Transform>();
                }
                copy.Attach(clone);
                map[component] = clone;
            }
            copy.transform.SetParent(parent, false);
            foreach (Transform child in original.transform.children)
            {
                CloneShell(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void Remap(Component clone, Dictionary<object, object> map)
        {
            for (Type t = clone.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(clone);
                    if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            copy.SetValue(Mapped(copy.GetValue(i), map), i);
                        }
                        field.SetValue(clone, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            copy.Add(Mapped(item, map));
                        }
                        field.SetValue(clone, copy);
                    }
                    else if (value is Object)
                    {
                        field.SetValue(clone, Mapped(value, map));
                    }
                }
            }
        }

        private static object Mapped(object value, Dictionary<object, object> map)
        {
            return value != null && map.TryGetValue(value, out object clone) ? clone : value;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Screen
    {
        // Host: the screen size in pixels.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // The keyboard as the host's part presses it: a key is down for the one frame after PressKey.
    internal static class Input
    {
        internal static bool GetKeyDown(KeyCode key) => StubEngine.keysDown.Contains(key);
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }
}
