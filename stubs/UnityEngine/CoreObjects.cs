// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform): objects, components and their hierarchy,
// with Unity's null semantics for destroyed objects. No renderer and no physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public class Object
    {
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name { get; set; }

        internal object MemberwiseCloneComponent() => MemberwiseClone();

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A destroyed object reads as false and equals null, as in the engine.
        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj)
        {
            StubEngine.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            StubEngine.DestroyNow(obj);
        }

        // Callers keep root game objects only.
        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).dontDestroyOnLoad = true;
        }

        // A prefab game object is cloned with its components; any other object (a GUISkin) is
        // copied member by member.
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
            {
                return (T)(Object)StubEngine.Clone(go);
            }
            // A component original is copied alone here, with no game object of its own and with
            // its reference members shared, whereas Unity clones the component's whole game object
            // and returns the matching component of the clone.
            return (T)original.MemberwiseCloneComponent();
        }

        // The frame loop drops destroyed components from the list before anyone asks.
        public static T FindObjectOfType<T>() where T : Object
        {
            // Components on inactive game objects are returned here too, unlike Unity, which skips
            // inactive objects.
            foreach (Component component in StubEngine.components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        internal bool dontDestroyOnLoad;
        private bool active = true;

        public Transform transform { get; private set; }

        // Callers pass no component type or just typeof(RectTransform), the object's transform.
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            // Only the first type is added here; Unity adds every type in the list.
            AddComponent(components.Length > 0 ? components[0] : typeof(Transform));
        }

        // A shell without components, for prefabs and clones.
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            this.prefab = prefab;
            if (!prefab)
            {
                StubEngine.gameObjects.Add(this);
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            StubEngine.Awake(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t)
            {
                transform = t;
            }
            if (!prefab)
            {
                StubEngine.components.Add(component);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        // Callers ask for the components of active objects only (includeInactive false).
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            // includeInactive is ignored: inactive objects and their children are always skipped,
            // whereas Unity includes them when it is true.
            result.Clear();
            Collect(transform, result);
        }

        private static void Collect<T>(Transform node, List<T> result)
        {
            if (!node.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in node.gameObject.components)
            {
                if (component is T match)
                {
                    result.Add(match);
                }
            }
            foreach (Transform child in node.children)
            {
                Collect(child, result);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            GetComponentsInChildren(false, found);
            return found.Count > 0 ? found[0] : default;
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => gameObject.GetComponentsInChildren(includeInactive, result);

        public T GetComponentInParent<T>()
        {
            for (Transform node = transform; node != null; node = node.parent)
            {
                T found = node.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }

        public Transform parent { get; private set; }

        // Callers parent new objects only.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // A null parent throws here, unlike Unity, where it unparents; an old parent's child
            // list also keeps this transform, where Unity removes it.
            parent = newParent;
            newParent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        // Corners in screen pixels. Only the cursor's image is asked, whose parent is no
        // RectTransform: the bottom-left corner is anchoredPosition less the pivot's share of the size.
        public void GetWorldCorners(Vector3[] corners)
        {
            var min = new Vector2(anchoredPosition.x - pivot.x * sizeDelta.x, anchoredPosition.y - pivot.y * sizeDelta.y);
            Vector2 max = new Vector2(min.x + sizeDelta.x, min.y + sizeDelta.y);
            corners[0] = new Vector3(min.x, min.y, 0f);
            corners[1] = new Vector3(min.x, max.y, 0f);
            corners[2] = new Vector3(max.x, max.y, 0f);
            corners[3] = new Vector3(max.x, min.y, 0f);
        }
    }
}
