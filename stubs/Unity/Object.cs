// Stand-in for UnityEngine.Object: the base of every engine object, with Unity's "destroyed equals null"
// rule, Instantiate (a deep clone of the hierarchy with references inside it remapped), Destroy at the end of
// the frame, DontDestroyOnLoad and the FindObject(s)OfType lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextInstanceId = 1;
        static readonly List<Object> registry = new List<Object>();
        /// <summary>
        /// IDs count up from 1 here, so every object has a positive ID, unlike Unity, which gives
        /// objects made at run time negative IDs.
        /// </summary>
        readonly int instanceId = nextInstanceId++;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            registry.Add(this);
        }

        /// <summary>Every object not destroyed: scene objects, prefab templates and assets.</summary>
        internal static IEnumerable<Object> All() => registry.ToArray();

        internal static void ForgetAll() => registry.Clear();

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // ---- destruction ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            StandIn.PlayerLoop.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            registry.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go) return;
            // The object's root is moved in this stub even when the object is a child, unlike
            // Unity, which only keeps root objects, or components on them, and leaves a child
            // where it is with a warning.
            go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyOnLoadScene);
        }

        // ---- lookups ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            return found.ToArray();
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) => Clone(original, null, null, null, false);

        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, null, null, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, null, null, instantiateInWorldSpace);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, position, rotation, true);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                var soMap = new Dictionary<object, object> { [so] = copy };
                CopySerializedFields(so, copy, soMap);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only ScriptableObjects, GameObjects and components can be cloned in this stub,
            // unlike Unity, which also clones other engine objects such as materials.
            if (source == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);

            var map = new Dictionary<object, object>();
            GameObject clone;
            using (GameObject.Constructing())
            {
                clone = CloneHierarchy(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform))
                        CopySerializedFields(c, pair.Value, map);
                clone.name = source.name + "(Clone)";
                var t = clone.transform;
                if (parent != null) t.SetParent(parent, worldSpace);
                else clone.MoveToScene(SceneManager.GetActiveScene());
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            clone.RunActivation();
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveSilently(source.activeSelf);
            var st = source.transform;
            var t = go.transform;
            map[st] = t;
            st.CopyLocalTo(t);
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = go.AddComponentSilently(c.GetType());
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
            }
            foreach (Transform child in st)
            {
                var childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentSilently(t);
            }
            return go;
        }

        /// <summary>Copies the fields Unity serializes, remapping references to objects inside the clone.</summary>
        internal static void CopySerializedFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Serialization.SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
        }

        static object CopyValue(object value, Type declared, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, type.GetGenericArguments()[0], map));
                return copy;
            }
            if (!Serialization.IsSerializableType(type)) return type.IsValueType ? value : null;
            if (map.TryGetValue(value, out var done)) return done;
            var result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (!type.IsValueType) map[value] = result;
            CopySerializedFields(value, result, map);
            return result;
        }
    }
}
