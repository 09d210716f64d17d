using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>The root script of a scene, found by its type. It registers itself when it awakes and leaves
    /// when it is destroyed, so it stays found while its object is inactive.</summary>
    public abstract class SceneRoot : MonoBehaviour
    {
        /// <summary>The framework's [Inject] (see alsanor.spiritbubbles.Inject).</summary>
        public class Inject : spiritbubbles.Inject
        {
        }

        static readonly Dictionary<Type, SceneRoot> registry = new Dictionary<Type, SceneRoot>();

        public static T GetInstance<T>() where T : SceneRoot
        {
            return registry.TryGetValue(typeof(T), out var root) ? (T)root : registry.Values.OfType<T>().FirstOrDefault();
        }

        public static void ClearRegistry()
        {
            registry.Clear();
        }

        void Awake()
        {
            registry[GetType()] = this;
            HandleAwake();
        }

        void OnDestroy()
        {
            if (registry.TryGetValue(GetType(), out var root) && ReferenceEquals(root, this)) registry.Remove(GetType());
            HandleDestroy();
        }

        protected virtual void HandleAwake()
        {
        }

        protected virtual void HandleDestroy()
        {
        }

        /// <summary>Called once the root is injected.</summary>
        public virtual void OnPostConstruct()
        {
        }
    }
}
