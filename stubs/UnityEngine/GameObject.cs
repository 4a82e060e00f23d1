// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour and their attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type Required;
        public RequireComponent(Type requiredComponent) { Required = requiredComponent; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool KeepOnLoad, IsAsset;
        readonly Transform m_Transform;
        bool m_Active = true;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform here, whereas in Unity a GameObject created
            // with new starts with a plain Transform.
            m_Transform = new RectTransform { Owner = this };
            Components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (m_Transform.parent is null || m_Transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and reports an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Engine.Refresh(this);
        }

        internal void SetActiveRaw(bool value) => m_Active = value;

        public T GetComponent<T>()
        {
            foreach (Component c in Components)
                if (c is T t && !c.Destroyed) return t;
            return default;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in Components)
                if (!c.Destroyed && c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in Components)
                if (c is T t && !c.Destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            var list = new List<T>();
            Collect(false, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(false, list, false);
            return list.ToArray();
        }

        internal bool Collect<T>(bool includeInactive, List<T> result, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (Component c in Components)
                if (c is T t && !c.Destroyed)
                {
                    result.Add(t);
                    if (first) return true;
                }
            foreach (Transform child in m_Transform.Children)
                if (child.gameObject.Collect(includeInactive, result, first) && first) return true;
            return false;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponentInternal(typeof(T), true);

        internal Component AddComponentInternal(Type type, bool withRequired)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
            if (withRequired)
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (r.Required != null && !r.Required.IsAbstract && !HasComponent(r.Required)) AddComponentInternal(r.Required, true);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = this;
            Components.Add(c);
            Engine.Refresh(c);
            return c;
        }

        bool HasComponent(Type type)
        {
            foreach (Component c in Components)
                if (type.IsInstanceOfType(c) && !c.Destroyed) return true;
            return false;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.Scene)
                if (!go.Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a MeshRenderer and a BoxCollider are added here, with no MeshFilter or mesh,
            // unlike Unity, whose cube primitive also carries a MeshFilter holding the cube mesh.
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        internal override string GetName() => Owner is null ? base.GetName() : Owner.name;
        internal override void SetName(string value)
        {
            if (Owner is null) base.SetName(value);
            else Owner.name = value;
        }

        public Transform transform => Owner.transform;
        public GameObject gameObject => Owner;
        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => Owner.GetComponentInChildren<T>();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Owner.Collect(includeInactive, result, false);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool EnabledSent;   // OnEnable delivered and not yet undone: active and enabled

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.Refresh(this);
            }
        }

        internal bool ActiveAndEnabled => m_Enabled && !Destroyed && gameObject.activeInHierarchy;
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator Routine;
        internal MonoBehaviour Owner;
        internal bool Done;
        internal int NextFrame;
        internal float WakeTime;
        internal Coroutine WaitFor;
        internal Coroutine() { }
    }
}
