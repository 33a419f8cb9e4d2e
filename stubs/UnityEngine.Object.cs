// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform, RectTransform, Behaviour, MonoBehaviour): only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int instanceId = nextId++;
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name { get; set; }

        public int GetInstanceID() { return instanceId; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name; }

        /// <summary>Destroys the object at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            obj.pendingDestroy = true;
            Host.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Host.LiveObjects())
            {
                if (go.pendingDestroy || !go.activeInHierarchy) continue;
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            GameObject go = copy as GameObject ?? ((Component)copy).gameObject;
            go.transform.position = position;
            go.transform.rotation = rotation;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Host.Clone(source, map);
            clone.name = source.name + "(Clone)";
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        internal bool isAsset;
        internal Transform offscreenHome;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            isAsset = Host.buildingAsset > 0;
            // Every object gets a RectTransform as its first component, unlike Unity, where a
            // plain GameObject gets a Transform.
            var rect = new RectTransform();
            Attach(rect);
            if (!isAsset) Host.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (!wasActive && activeInHierarchy) Host.Awaken(this);
        }

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// RequireComponent attributes on the type are not read here, unlike Unity, which also adds
        /// the required components.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (!isAsset && Host.suppressAwake == 0 && activeInHierarchy) Host.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            if (destroyed) return null;
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.LiveObjects().Where(g => g.tag == tag && !g.pendingDestroy && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } }

        public Transform transform { get { return gameObjectValue.transform; } }

        public override string name { get { return gameObjectValue?.name; } set { gameObjectValue.name = value; } }

        public string tag { get { return gameObjectValue.tag; } set { gameObjectValue.tag = value; } }

        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
    }

    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        /// <summary>
        /// This is a plain field that does not combine with the parent's rotation, unlike Unity's
        /// world rotation.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentValue; } set { SetParent(value); } }

        public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }

        public Vector3 position
        {
            // World position is the parent's position plus the local offset, ignoring the parent's
            // rotation and scale, which Unity applies.
            get { return parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = parentValue == null ? value : value - parentValue.position; }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position moves with
        /// the new parent, unlike Unity with true, which keeps the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentValue)) return;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (!wasActive && gameObject.activeInHierarchy) Host.Awaken(gameObject);
        }

        public void SetAsFirstSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        // New objects are 100x100, so the list heights that the scenes add up are not 0.
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (value && gameObject != null && gameObject.activeInHierarchy) Host.Awaken(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }

        public void StopAllCoroutines() { Host.StopCoroutines(this); }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeTime;
        internal bool done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) { this.type = type; }
    }
}
