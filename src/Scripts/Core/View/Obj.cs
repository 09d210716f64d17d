/*
 * Every public Create overload ends in the private Create, which reuses a pooled instance of the
 * prefab when Take finds one and instantiates otherwise, then parents, places and activates it.
 * Pooling depends on order: Instantiate records an instance's prefab only if EnsurePoolSize has
 * already made that prefab's pool, and Destroy sends back only recorded instances. Both static
 * maps are shared by all callers, and Clear empties them together, destroying what waits in the
 * pools.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PuzzleCore
{
    /// <summary>Creating and destroying scene objects. Instances of prefabs given a pool (<see cref="EnsurePoolSize"/>)
    /// go back to their pool on Destroy and are reused by the next Create.</summary>
    public static class Obj
    {
        /// <summary>
        /// Raised after an instance has been deactivated, cleared and pushed onto its pool.
        /// </summary>
        public static event Action<GameObject> onAddedToPool;

        /// <summary>
        /// A prefab has a key here only after EnsurePoolSize ran for it.
        /// </summary>
        static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
        /// <summary>
        /// Maps an instance, in use or waiting, to the prefab whose pool it returns to.
        /// </summary>
        static readonly Dictionary<GameObject, GameObject> prefabOfInstance = new Dictionary<GameObject, GameObject>();

        public static T Create<T>(T prefab, Object parent) where T : Object
        {
            return Create<T>((Object)prefab, parent, null, null);
        }

        public static T Create<T>(T prefab, Object parent, Vector3 localPosition) where T : Object
        {
            return Create<T>((Object)prefab, parent, localPosition, null);
        }

        public static T Create<T>(T prefab, Object parent, Vector3 localPosition, Quaternion rotation) where T : Object
        {
            return Create<T>((Object)prefab, parent, localPosition, rotation);
        }

        public static T Create<T>(Object prefab, Object parent, Vector3 localPosition) where T : Object
        {
            return Create<T>(prefab, parent, localPosition, null);
        }

        public static GameObject CreateGameObject(GameObject prefab, Object parent)
        {
            return Create<GameObject>(prefab, parent, null, null);
        }

        public static GameObject CreateGameObject(GameObject prefab, Object parent, Vector3 localPosition)
        {
            return Create<GameObject>(prefab, parent, localPosition, null);
        }

        public static GameObject CreateGameObject(GameObject prefab, Object parent, Vector3 localPosition, Quaternion rotation)
        {
            return Create<GameObject>(prefab, parent, localPosition, rotation);
        }

        static T Create<T>(Object prefab, Object parent, Vector3? localPosition, Quaternion? rotation) where T : Object
        {
            if (prefab == null) return null;
            // A prefab given as a component is reduced to its GameObject, so it shares the pool of
            // that GameObject.
            var prefabGo = GameObjectOf(prefab);
            var instance = Take(prefabGo) ?? Instantiate(prefabGo);
            var parentTransform = TransformOf(parent);
            instance.transform.SetParent(parentTransform, false);
            // Without a given position or rotation the prefab's own local values are used, so a
            // reused instance does not keep those of its last use.
            instance.transform.localPosition = localPosition ?? prefabGo.transform.localPosition;
            instance.transform.localRotation = rotation ?? prefabGo.transform.localRotation;
            // Pooled instances were deactivated by AddToPool, so both the reused and the new path
            // need this.
            instance.SetActive(true);
            // GameObject or Object requests get the instance itself; any other T is looked up as a
            // component, giving null if the instance lacks one.
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object)) return instance as T;
            return instance.GetComponent(typeof(T)) as T;
        }

        static GameObject Instantiate(GameObject prefab)
        {
            var instance = Object.Instantiate(prefab);
            instance.name = prefab.name;
            // An instance made before its prefab has a pool stays unrecorded and is later
            // destroyed for real.
            if (pools.ContainsKey(prefab)) prefabOfInstance[instance] = prefab;
            return instance;
        }

        static GameObject Take(GameObject prefab)
        {
            Stack<GameObject> pool;
            // Pooled objects destroyed elsewhere compare equal to null under Unity's overload, so
            // they are popped and skipped until a live one is found or the stack is empty.
            while (pools.TryGetValue(prefab, out pool) && pool.Count > 0)
            {
                var go = pool.Pop();
                if (go != null) return go;
            }
            return null;
        }

        /// <summary>Gives the prefab a pool holding at least <paramref name="count"/> inactive instances under the parent.</summary>
        public static void EnsurePoolSize(GameObject prefab, int count, Transform parent)
        {
            if (prefab == null) return;
            Stack<GameObject> pool;
            if (!pools.TryGetValue(prefab, out pool)) pools[prefab] = pool = new Stack<GameObject>();
            // Only instances waiting in the stack count, not ones handed out; e.g. count 5 with 3
            // waiting makes 2 more.
            while (pool.Count < count)
            {
                var go = Instantiate(prefab);
                go.transform.SetParent(parent, false);
                AddToPool(go, prefab);
            }
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float delay)
        {
            if (obj == null) return;
            var go = GameObjectOf(obj);
            GameObject prefab;
            // Only an immediate destroy of a recorded instance pools it; a positive delay, an
            // unrecorded object or a destroyed prefab falls through to a real destroy.
            if (go != null && delay <= 0f && prefabOfInstance.TryGetValue(go, out prefab) && prefab != null)
            {
                AddToPool(go, prefab);
            }
            else
            {
                if (go != null) prefabOfInstance.Remove(go);
                // When obj has no GameObject, such as an asset, obj itself is destroyed.
                Object.Destroy(go != null ? go : obj, delay);
            }
        }

        static void AddToPool(GameObject go, GameObject prefab)
        {
            go.SetActive(false);
            // Inactive children must be included, since the object was just deactivated and none
            // would be found otherwise.
            foreach (var poolable in go.GetComponentsInChildren<IPoolableView>(true)) poolable.Clear();
            // The key exists here: instances are recorded only for prefabs with a pool, and Clear
            // empties both maps together.
            pools[prefab].Push(go);
            if (onAddedToPool != null) onAddedToPool(go);
        }

        public static void DestroyChildren(Object parent)
        {
            var transform = TransformOf(parent);
            if (transform == null) return;
            // Pooled children stay under this parent; if they die with it later, Take skips them
            // as null.
            for (var i = transform.childCount - 1; i >= 0; i--) Destroy(transform.GetChild(i).gameObject);
        }

        public static void Clear()
        {
            // Instances in use are left in the scene but forgotten, so a later Destroy removes
            // them for real.
            foreach (var pool in pools.Values)
                foreach (var go in pool)
                    if (go != null) Object.Destroy(go);
            pools.Clear();
            prefabOfInstance.Clear();
        }

        static GameObject GameObjectOf(Object obj)
        {
            // A Component maps to its GameObject, a GameObject to itself, anything else to null.
            var component = obj as Component;
            return component != null ? component.gameObject : obj as GameObject;
        }

        static Transform TransformOf(Object obj)
        {
            var go = obj == null ? null : GameObjectOf(obj);
            return go != null ? go.transform : null;
        }
    }
}
