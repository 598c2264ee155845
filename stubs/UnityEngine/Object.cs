// Stand-in for Unity (UnityEngine): the object model. Destroyed objects compare equal to null,
// Destroy waits for the end of the frame, and Instantiate makes an independent copy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Object model for the simulation. Every non-asset GameObject registers with Simulation when
    /// built, and its components live in one list with the Transform first. Life-cycle work goes
    /// through Simulation: Wake on AddComponent, Activate on SetActive and Instantiate, and
    /// ScheduleDestroy on Destroy. Equality, bool conversion and component lookups all check the
    /// destroyed flag.
    /// </summary>
    public enum FindObjectsSortMode { None, InstanceID }

    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        string m_Name;
        internal bool m_Destroyed;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        /// <summary>True while the object exists; a destroyed one reads as false, as Unity's null does.</summary>
        internal static bool IsAlive(Object o) => o is not null && !o.m_Destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a), bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
                return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is Object o && this == o);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives only the stored name, while Unity adds the type in parentheses.
        /// </summary>
        public override string ToString() => m_Name;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
                Simulation.ScheduleDestroy(obj, t);
        }

        /// <summary>Nothing here unloads scenes, so every object already outlives a load.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, (position, rotation));

        static T Instantiate<T>(T original, (Vector3, Quaternion)? pose) where T : Object
        {
            if (!IsAlive(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and components can be cloned here, while Unity's Instantiate also
            // copies other objects such as ScriptableObjects.
            if (source == null)
                throw new ArgumentException($"Cannot instantiate {original.GetType().Name}.");

            GameObject copy = Cloner.Clone(source, out Dictionary<object, object> map);
            if (pose.HasValue)
            {
                copy.transform.position = pose.Value.Item1;
                copy.transform.rotation = pose.Value.Item2;
            }
            Simulation.Activate(copy.transform, sortByOrder: false);
            return original is GameObject ? copy as T : (T)map[original];
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// The sort mode is ignored, so InstanceID order is never applied, unlike Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findInactive, FindObjectsSortMode sortMode)
        {
            return Simulation.SceneObjects()
                .Where(go => findInactive == FindObjectsInactive.Include || go.activeInHierarchy)
                .SelectMany(go => go.m_Components.OfType<T>())
                .ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        /// <summary>Prefab assets never run life-cycle methods and are never found.</summary>
        internal bool m_IsAsset;

        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag is set that is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, false) { }

        internal GameObject(string name, bool isAsset, bool rectTransform)
        {
            this.name = name;
            m_IsAsset = isAsset;
            Transform t = rectTransform ? new RectTransform() : new Transform();
            t.gameObject = this;
            m_Components.Add(t);
            if (!isAsset)
                Simulation.Register(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.m_ActiveSelf)
                        return false;
                }
                return !m_Destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            if (!value)
            {
                if (activeInHierarchy)
                    Simulation.Deactivate(transform);
                m_ActiveSelf = false;
                return;
            }
            m_ActiveSelf = true;
            if (activeInHierarchy)
                Simulation.Activate(transform, sortByOrder: false);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = AddComponentRaw(type, addRequired: true);
            if (!m_IsAsset && activeInHierarchy)
                Simulation.Wake(c);
            return c;
        }

        /// <summary>
        /// Nothing here checks DisallowMultipleComponent, so a second copy is added, while Unity
        /// refuses it and returns null.
        /// </summary>
        internal Component AddComponentRaw(Type type, bool addRequired)
        {
            if (addRequired)
            {
                foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (req.m_Type0 == typeof(RectTransform) && !(transform is RectTransform))
                        transform.ReplaceWith(new RectTransform());
                    else if (GetComponent(req.m_Type0) == null)
                        AddComponent(req.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_Components.Add(c);
            return c;
        }

        internal Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault(c => IsAlive(c as Object));
        public T[] GetComponents<T>() => m_Components.OfType<T>().Where(c => IsAlive(c as Object)).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.m_Children.ToArray())
                Collect(child, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) =>
            Simulation.SceneObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                Simulation.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && IsAlive(this) && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine) => Coroutine.Start(this, routine);

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
    }

    public class ScriptableObject : Object
    {
    }
}
