// Stand-in for the Unity engine's player loop, as the host's part drives it: a physics step,
// Update, the IMGUI events and the end-of-frame destroys, with messages sent by reflection in
// creation order. Also Time, Screen and the keyboard input of one frame.
using System;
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

        // Stand-ins whose statics outlive their objects (the chat log, the network flags) add
        // their resets here, so one Reset leaves a clean game.
        internal static event System.Action ResetStatics;

        // Host: where the mouse is, in screen pixels from the top-left corner.
        public static Vector2 MousePosition { get; set; }

        // Host: destroys every object and clears time, input and the mouse.
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            components.Clear();
            pendingDestroys.Clear();
            keysDown.Clear();
            clickPending = false;
            MousePosition = Vector2.zero;
            Time.time = 0f;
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

        // Host: frames until that much game time has passed.
        public static void Wait(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        // Host: one frame of one physics step, then Update, then the GUI events (a pending
        // mouse-down, then Repaint, each after its Layout pass), then the deferred destroys.
        public static void Frame()
        {
            Time.time += Time.fixedDeltaTime;
            SendAll("FixedUpdate");
            Time.unscaledDeltaTime = Time.fixedDeltaTime;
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
                    Invoke(component, onGui);
                }
            }
        }

        // Live MonoBehaviours (none is ever disabled or inactive), in creation order; a copy, so
        // components added during a pass get their messages from the next one.
        private static List<Component> Live()
        {
            components.RemoveAll(c => c.destroyed);
            return components.FindAll(c => c is MonoBehaviour);
        }

        private static void SendAll(string message)
        {
            foreach (Component component in Live())
            {
                Send(component, message);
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

        // As in the engine, an exception in one message is logged and the loop goes on.
        private static void Invoke(Component component, MethodInfo method)
        {
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"Exception in {component.GetType().Name}.{method.Name}: {e.InnerException}");
            }
        }

        // Each message is declared on the component's own class.
        private static MethodInfo Find(Type type, string message)
        {
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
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
                foreach (Transform child in go.transform.children)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in go.components.ToArray())
                {
                    Send(component, "OnDestroy");
                    component.destroyed = true;
                }
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (obj is Component component)
            {
                Send(component, "OnDestroy");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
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

        // Clones a prefab (a root object without children, and none are added to a clone);
        // fields referring to its components (a SkillLocator's slots) are pointed at the clone's,
        // and each cloned component then gets Awake.
        internal static GameObject Clone(GameObject original)
        {
            var copy = new GameObject(original.name + "(Clone)", false);
            var map = new Dictionary<Component, Component>();
            foreach (Component component in original.components)
            {
                var clone = (Component)component.MemberwiseCloneComponent();
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (Component clone in map.Values)
            {
                foreach (FieldInfo field in clone.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (field.GetValue(clone) is Component value && map.TryGetValue(value, out Component mapped))
                    {
                        field.SetValue(clone, mapped);
                    }
                }
            }
            foreach (Component clone in map.Values)
            {
                Awake(clone);
            }
            return copy;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; } = 0.02f;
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

    // The function keys, which the panel's key setting may name.
    public enum KeyCode
    {
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }
}
