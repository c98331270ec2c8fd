// Stand-in for Unity's core module (UnityEngine): GameObject, with components, activation and
// the lifecycle messages that follow it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();
        bool _activeSelf = true;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool outer = Engine.BeginBuild();
            Engine.Add(this);
            var t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(t);
            foreach (var type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
            Engine.EndBuild(outer);
        }

        internal List<Component> Components => _components;

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get => _tag; set => _tag = value; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => _tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Refresh(this);
        }

        internal void SetActiveQuiet(bool value) => _activeSelf = value;

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.Objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        #region Components

        void Attach(Component c)
        {
            c._gameObject = this;
            _components.Add(c);
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null && r != typeof(Transform)) AddComponent(r);
            var c = AddComponentRaw(type);
            Engine.Refresh(this);
            return c;
        }

        internal void RemoveComponent(Component c) => _components.Remove(c);

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (type.IsInstanceOfType(c) && !c._destroyed) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => GetComponentsInChildren<T>(true, false).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive, true).Find(c => c != null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive, true).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
            return default;
        }

        internal List<T> GetComponentsInChildren<T>(bool includeInactive, bool recurse)
        {
            var result = new List<T>();
            if (!includeInactive && !activeInHierarchy) return result;
            foreach (var c in _components)
                if (c is T t && !c._destroyed) result.Add(t);
            if (recurse)
                foreach (Transform child in transform)
                    result.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive, true));
            return result;
        }

        #endregion
    }
}
