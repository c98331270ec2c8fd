// Stand-in for Unity's core module (UnityEngine): the base of every engine object, with Unity's
// null semantics, Instantiate (deep clone of a hierarchy) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool _destroyed;

        internal string _name;

        public string name
        {
            get => this is Component c && c._gameObject != null ? c._gameObject._name : _name;
            set { if (this is Component c && c._gameObject != null) c._gameObject._name = value; else _name = value; }
        }

        public int GetInstanceID() => _id;
        public override int GetHashCode() => _id;
        /// <summary>
        /// Equals(null) is false here even for a destroyed object, while Unity's Equals, like ==,
        /// counts a destroyed object as equal to null.
        /// </summary>
        public override bool Equals(object other) => other is Object o && this == o;
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        #region Instantiate

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Clone(original, parent, null, null, instantiateInWorldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, position, rotation, true);

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType());
                CopyFields(so, copy, new Dictionary<object, object>(), true);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool outer = Engine.BeginBuild();
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, false);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldStays && position == null);
            if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            Engine.EndBuild(outer);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = source.layer;
            go.tag = source.tag;
            go.SetActiveQuiet(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocalPose(source.transform);
            foreach (var c in source.Components)
            {
                if (c is Transform) continue;
                var copy = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, map).transform.SetParentRaw(go.transform);
            return go;
        }

        // Copies serialized fields (public or [SerializeField], not [NonSerialized]); the stand-in's own
        // types copy all their fields but events, as their state is what Unity serializes natively.
        internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool all)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                bool allHere = all || Engine.IsStandIn(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
                    if (!allHere && !((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            Type type = v.GetType();
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
            {
                if (type.Namespace == "System") return v;
                object copy = type.IsValueType ? v : Activator.CreateInstance(type, true);
                CopyFields(v, copy, map, true);
                return copy;
            }
            // A field holding a class that is neither [Serializable] nor an array or generic list
            // keeps the same instance in the clone here. Unity does not serialize such a field, so
            // its clone gets the field initializer's value.
            return v;
        }

        #endregion

        #region Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Engine.DestroyNow(obj);
        }

        #endregion
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Requires a public parameterless constructor, which Unity's CreateInstance&lt;T&gt; does
        /// not, and calls no Awake or OnEnable, which Unity does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = "" };
    }
}
