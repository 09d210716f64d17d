/*
 * Extension shortcuts that forward to Obj to create and destroy Unity objects, so a prefab or
 * asset proxy can be made under a parent with prefab.Create(parent). The AssetProxy overloads load
 * the prefab through AssetLoader first. DestroyChildren can spare inactive children.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace PuzzleCore
{
    public static class ObjExtensions
    {
        public static T Create<T>(this T prefab, Object parent) where T : Object
        {
            return Obj.Create(prefab, parent);
        }

        public static T Create<T>(this T prefab, Object parent, Vector3 localPosition) where T : Object
        {
            return Obj.Create(prefab, parent, localPosition);
        }

        public static GameObject CreateGameObject(this AssetProxy<GameObject> prefab, Object parent)
        {
            return Obj.CreateGameObject(AssetLoader.Load(prefab, true), parent);
        }

        public static GameObject CreateGameObject(this AssetProxy<GameObject> prefab, Object parent, Vector3 localPosition)
        {
            return Obj.CreateGameObject(AssetLoader.Load(prefab, true), parent, localPosition);
        }

        /// <summary>Destroys the object (a component with its game object) through <see cref="Obj"/>.</summary>
        public static void Destroy(this Object obj)
        {
            Obj.Destroy(obj);
        }

        /// <summary>Destroys the children; with <paramref name="activeOnly"/> it spares the inactive ones (templates).</summary>
        public static void DestroyChildren(this Transform transform, bool activeOnly)
        {
            // Walking from the last index down keeps the children not yet visited at valid
            // indices, even if destroying one removes it at once. Example: with three children and
            // activeOnly, an inactive child at index 1 is kept.
            for (var i = transform.childCount - 1; i >= 0; i--)
            {
                var child = transform.GetChild(i).gameObject;
                if (!activeOnly || child.activeSelf) Obj.Destroy(child);
            }
        }
    }
}
