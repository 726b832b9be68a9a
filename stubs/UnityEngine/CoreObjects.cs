// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform): objects, components and their hierarchy,
// with Unity's null semantics for destroyed objects. No renderer and no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61,
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName;
        public HideFlags hideFlags;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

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

        public override string ToString() => name;

        public static void Destroy(Object obj)
        {
            if (Alive(obj))
            {
                StubEngine.pendingDestroys.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            StubEngine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.transform.Root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
            {
                return (T)(Object)StubEngine.Clone(go, null);
            }
            if (original is Component component)
            {
                var map = new Dictionary<object, object>();
                StubEngine.Clone(component.gameObject, map);
                return (T)map[component];
            }
            var copy = (Object)original.MemberwiseCloneComponent();
            copy.destroyed = false;
            return (T)copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component component in StubEngine.components)
            {
                if (component is T found && Alive(component) && component.gameObject.activeInHierarchy)
                {
                    return found;
                }
            }
            return null;
        }

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        internal bool dontDestroyOnLoad;
        private bool active = true;

        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            Type transformType = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in components)
            {
                if (type != transformType)
                {
                    AddComponent(type);
                }
            }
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
            if (component is Transform t && transform == null)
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
                if (component is T found && Alive(component))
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
                if (component is T match && Alive(component))
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            GetComponentsInChildren(false, found);
            return found.Count > 0 ? found[0] : default;
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(transform, includeInactive, result);
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component component in node.gameObject.components)
            {
                if (component is T match && Alive(component))
                {
                    result.Add(match);
                }
            }
            foreach (Transform child in node.children)
            {
                Collect(child, includeInactive, result);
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

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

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

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Transform parent { get; private set; }

        internal Transform Root => parent == null ? this : parent.Root;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        // The bottom-left corner in screen pixels: the anchor point inside the parent's rect,
        // plus anchoredPosition, less the pivot's share of the size.
        private Vector2 BottomLeft()
        {
            Vector2 origin = Vector2.zero;
            if (parent is RectTransform rect)
            {
                Vector2 parentCorner = rect.BottomLeft();
                origin = new Vector2(parentCorner.x + anchorMin.x * rect.sizeDelta.x, parentCorner.y + anchorMin.y * rect.sizeDelta.y);
            }
            return new Vector2(origin.x + anchoredPosition.x - pivot.x * sizeDelta.x,
                               origin.y + anchoredPosition.y - pivot.y * sizeDelta.y);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Vector2 min = BottomLeft();
            Vector2 max = new Vector2(min.x + sizeDelta.x, min.y + sizeDelta.y);
            corners[0] = new Vector3(min.x, min.y, 0f);
            corners[1] = new Vector3(min.x, max.y, 0f);
            corners[2] = new Vector3(max.x, max.y, 0f);
            corners[3] = new Vector3(max.x, min.y, 0f);
        }
    }
}
