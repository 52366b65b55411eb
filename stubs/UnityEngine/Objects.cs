// Stands in for the Unity engine: objects, game objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string objectName = "";
        internal bool destroyed;

        // A component shares the name of its game object.
        internal virtual Object NameHolder => this;

        public string name
        {
            get { return NameHolder.objectName; }
            set { NameHolder.objectName = value; }
        }

        // A destroyed object compares equal to null, as the game's null checks expect.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !(o is null) && !o.destroyed; }

        /// <summary>
        /// Equals here is plain reference identity, so a destroyed object does not equal null
        /// through it, unlike Unity, whose Equals follows the same null rule as ==.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Gives the bare name, unlike Unity, which appends the type in parentheses.
        /// </summary>
        public override string ToString() { return name; }

        // Destroyed at the end of the frame.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        // Destroyed at the end of the first frame at least t seconds later.
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            EngineHost.ScheduleDestroy(obj, Time.time + t);
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components) if (!c.destroyed && c is T found) return found;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        readonly Transform ownTransform;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            objectName = name;
            ownTransform = new Transform();
            ownTransform.owner = this;
            this.components.Add(ownTransform);
            EngineHost.objects.Add(this);
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform => ownTransform;

        public bool activeSelf => active;

        internal bool activeInHierarchy => active && (ownTransform.parentTransform == null || ownTransform.parentTransform.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type type)
        {
            EngineHost.Install();
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour b) EngineHost.Register(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (!c.destroyed && c is T found) return found;
            return default;
        }

        // Only components on active objects count, as in the engine.
        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            Collect(found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found, false);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool first)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (!c.destroyed && c is T t) { found.Add(t); if (first) return; }
            }
            foreach (Transform child in ownTransform.children)
            {
                child.gameObject.Collect(found, first);
                if (first && found.Count > 0) return;
            }
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        internal override Object NameHolder => owner is null ? this : owner;

        public GameObject gameObject => owner;

        public Transform transform => owner.transform;

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
    }

    public sealed class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 position0;
        Quaternion rotation0 = Quaternion.identity;
        Vector3 scale0 = Vector3.one;

        internal Transform() { }

        public Transform parent => parentTransform;

        public Vector3 localPosition { get { return position0; } set { position0 = value; } }

        public Quaternion localRotation { get { return rotation0; } set { rotation0 = value; } }

        public Vector3 localScale { get { return scale0; } set { scale0 = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? position0 : parentTransform.TransformPoint(position0); }
            set { position0 = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? rotation0 : parentTransform.rotation * rotation0; }
            set { rotation0 = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return new Vector3(s.x * scale0.x, s.y * scale0.y, s.z * scale0.z);
            }
        }

        // Local point to world: scale, rotate, move, then the same for each parent.
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 scaled = new Vector3(p.x * scale0.x, p.y * scale0.y, p.z * scale0.z);
            Vector3 local = position0 + rotation0 * scaled;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 r = Quaternion.Inverse(rotation0) * (q - position0);
            return new Vector3(Divide(r.x, scale0.x), Divide(r.y, scale0.y), Divide(r.z, scale0.z));
        }

        static float Divide(float a, float b) { return b == 0 ? 0 : a / b; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            Vector3 s = parent == null ? Vector3.one : parent.lossyScale;
            scale0 = new Vector3(Divide(worldScale.x, s.x), Divide(worldScale.y, s.y), Divide(worldScale.z, s.z));
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string n)
        {
            Transform at = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in at.children) if (!child.destroyed && child.name == part) { next = child; break; }
                if (next == null) return null;
                at = next;
            }
            return at;
        }
    }

    public class MonoBehaviour : Component
    {
        internal int order, sequence;
        internal bool started;
        internal Action awake, start, update, lateUpdate, onGUI, onDestroy, onApplicationQuit;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            EngineHost.StartCoroutine(c);
            return c;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // This stub only constructs the object, while Unity's CreateInstance also calls Awake
            // and OnEnable.
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal float resumeAt;
        internal int steppedFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        internal readonly int order;

        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        internal readonly float min;

        public MinAttribute(float min) { this.min = min; }
    }
}
