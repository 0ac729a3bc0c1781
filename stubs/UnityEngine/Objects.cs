// Stands in for Unity's object model: Object (null after Destroy), GameObject, Component, Transform
// (the local/world hierarchy), Behaviour, MonoBehaviour and ScriptableObject, with the attributes the game uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 52 }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object target) { if (!(target is null)) StandIn.destroyQueue.Add(target); }
        public static void DestroyImmediate(Object target) { StandIn.DestroyNow(target); }
        /// <summary>
        /// Any object in a hierarchy is handled here by marking its root as persistent, whereas
        /// Unity's DontDestroyOnLoad works only on root GameObjects or components on them and warns
        /// for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }
        /// <summary>
        /// Only a GameObject can be cloned in this stub, so passing a component throws on the cast,
        /// while Unity's Instantiate also accepts a component and returns the matching component of
        /// the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        { return (T)(Object)GameObject.Clone((GameObject)(Object)original, parent); }
        public static T FindFirstObjectByType<T>() where T : Object
        { foreach (T found in StandIn.Find<T>()) return found; return null; }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        { return new List<T>(StandIn.Find<T>()).ToArray(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent, asset;
        bool active = true;
        public Transform transform { get; private set; }
        public int layer;

        public GameObject(string name, params Type[] types) : this(name, false, Array.IndexOf(types, typeof(RectTransform)) >= 0)
        {
            StandIn.roots.Add(this);
            foreach (Type type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }
        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name; this.asset = asset;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this; components.Add(transform);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        bool Live => activeInHierarchy && !asset;

        public void SetActive(bool value)
        {
            if (active == value) return;
            if (!value) Broadcast(transform, false);
            active = value;
            if (value && Live) Broadcast(transform, true);
        }
        // Unity calls Awake and OnEnable as an object first becomes active, OnDisable as it stops being so.
        internal static void Broadcast(Transform node, bool on)
        {
            if (!node.gameObject.active) return;
            foreach (Component c in node.gameObject.components.ToArray()) if (c is Behaviour b) b.Activate(on);
            foreach (Transform child in node.children.ToArray()) Broadcast(child, on);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in need.types) if (GetComponent(required) == null) AddComponent(required);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (Live && component is Behaviour b) b.Activate(true);
            return component;
        }
        internal Component GetComponent(Type type) { return components.Find(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponentsInChildren<T>() { var found = new List<T>(); Collect(transform, found); return found.ToArray(); }
        static void Collect<T>(Transform node, List<T> found)
        {
            if (!node.gameObject.active) return;
            foreach (Component c in node.gameObject.components) if (c is T t && !c.destroyed) found.Add(t);
            foreach (Transform child in node.children) Collect(child, found);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original);
            copy.name = original.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false); else StandIn.roots.Add(copy);
            if (copy.Live) Broadcast(copy.transform, true);
            return copy;
        }
        static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name, false, original.transform is RectTransform) { active = original.active, layer = original.layer };
            Transform from = original.transform, to = copy.transform;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            foreach (Component c in original.components) if (!(c is Transform)) copy.components.Add(c.CopyTo(copy));
            foreach (Transform child in from.children) Copy(child.gameObject).transform.SetParent(to, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInChildren<T>() { T[] found = GetComponentsInChildren<T>(); return found.Length > 0 ? found[0] : default; }
        /// <summary>
        /// Inactive GameObjects are searched here as well, unlike Unity's GetComponentInParent,
        /// which by default skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            { T found = t.GetComponent<T>(); if (found != null) return found; }
            return default;
        }
        internal virtual Component CopyTo(GameObject owner) { var c = (Component)MemberwiseClone(); c.gameObject = owner; return c; }
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;
        internal bool awoken, enableCalled, started;
        public bool enabled
        {
            get { return enabledSelf; }
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (awoken && gameObject.activeInHierarchy) { StandIn.Send(this, value ? "OnEnable" : "OnDisable"); enableCalled = value; }
            }
        }
        internal void Activate(bool on)
        {
            if (on && !awoken) { awoken = true; StandIn.Send(this, "Awake"); }
            if (destroyed || on == enableCalled || (on && !enabledSelf)) return;
            enableCalled = on;
            StandIn.Send(this, on ? "OnEnable" : "OnDisable");
        }
        internal override Component CopyTo(GameObject owner)
        { var c = (Behaviour)base.CopyTo(owner); c.awoken = c.enableCalled = c.started = false; return c; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step()) StandIn.coroutines.Add(coroutine);
            return coroutine;
        }
        public void StopCoroutine(IEnumerator routine) { StandIn.coroutines.RemoveAll(c => c.owner == this && c.routine == routine); }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }
        // Runs to the next yield; false once the routine has ended.
        internal bool Step()
        {
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) { stack.Pop(); continue; }
                if (stack.Peek().Current is IEnumerator nested) { stack.Push(nested); continue; }
                return true;
            }
            return false;
        }
    }

    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public void SetParent(Transform value) { SetParent(value, true); }
        /// <summary>
        /// Reparenting sends no Awake, OnEnable or OnDisable here. In Unity, moving an object into
        /// or out of an inactive hierarchy changes its activeInHierarchy and fires those messages.
        /// </summary>
        public void SetParent(Transform value, bool worldPositionStays)
        {
            Vector3 p = position; Quaternion r = rotation; Vector3 s = lossyScale;
            if (parentTransform != null) parentTransform.children.Remove(this); else StandIn.roots.Remove(gameObject);
            parentTransform = value;
            if (value != null) value.children.Add(this); else if (!gameObject.asset) StandIn.roots.Add(gameObject);
            if (!worldPositionStays) return;
            position = p; rotation = r;
            Vector3 ps = value != null ? value.lossyScale : Vector3.one;
            localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
        }
        public bool IsChildOf(Transform other)
        { for (Transform t = this; t != null; t = t.parentTransform) if (t == other) return true; return false; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return InverseTransformVector(p - position); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 InverseTransformVector(Vector3 v)
        { Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * v; return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z); }
    }

    /// <summary>
    /// The anchors and offsets are plain fields that drive no layout here, whereas Unity's
    /// offsetMin and offsetMax are properties derived from the anchored position, size and anchors.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type a, Type b) { types = new[] { a, b }; }
    }
    public sealed class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class CreateAssetMenu : Attribute { public string menuName; }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class HideInInspector : Attribute { }
    public sealed class TextAreaAttribute : Attribute { }
}
