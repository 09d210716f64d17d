// Stand-in for UnityEngine.GameObject: components, the active state, tags and layers, and its place in a scene.
// Lifecycle (Awake/OnEnable/OnDisable/OnDestroy) runs as the object becomes active, inactive or destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform _transform;
        bool _activeSelf = true;
        internal SceneManager.SceneData sceneData;   // set on root objects of a scene; null for a prefab template
        string _tag = "Untagged";

        static int constructing;

        public GameObject(string name) : this(name, SceneManager.GetActiveScene().data) { }

        internal GameObject(string name, SceneManager.SceneData scene)
        {
            this.name = name;
            // Each new object gets a RectTransform in this stub, where Unity's new
            // GameObject(name) gets a plain Transform.
            _transform = new RectTransform();
            _transform.Attach(this);
            components.Add(_transform);
            sceneData = scene;
            scene?.roots.Add(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.sceneData);
        /// <summary>
        /// Any int is kept as the layer in this stub, while Unity reports an error for a layer
        /// outside 0 to 31 and keeps the old one.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return _tag; }
            // Any string is taken as a tag in this stub, unlike Unity, which throws when the tag
            // is not defined in the project.
            set { _tag = value; }
        }

        public bool CompareTag(string t) => _tag == t;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_activeSelf) return false;
                var p = _transform.parent;
                return p == null ? sceneData != null : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy) RunActivation();
            else if (was && !activeInHierarchy) RunDeactivation();
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        /// <summary>Active in the hierarchy, or for a prefab asset (in no scene) active up to its root.</summary>
        bool ActiveUpTo(GameObject top)
        {
            if (top.transform.root.gameObject.sceneData != null) return activeInHierarchy;
            for (var g = this; g != null; g = g._transform.parent?.gameObject)
                if (!g._activeSelf || g.destroyed) return false;
            return true;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = AddComponentSilently(type);
            if (activeInHierarchy && constructing == 0) RunActivation();
            return c;
        }

        internal Component AddComponentSilently(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponentSilently(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            (Component)GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(false));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            foreach (var go in SelfAndDescendants())
                if (includeInactive || go.ActiveUpTo(this))
                    found.AddRange(go.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)));
            return found.ToArray();
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));

        public Component GetComponentInParent(Type type)
        {
            // The search walks every parent whatever its active state, so components on inactive
            // objects are found in this stub, unlike Unity, whose GetComponentInParent skips
            // inactive objects unless told to include them.
            for (var t = _transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        // ---- lookups ----

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Live().Where(g => g.activeInHierarchy && g._tag == tag).ToArray();


        /// <summary>Every object of the loaded scenes (DontDestroyOnLoad included), depth first.</summary>
        internal static IEnumerable<GameObject> Live()
        {
            foreach (var scene in SceneManager.LoadedScenes().ToList())
                foreach (var root in scene.roots.ToList())
                    foreach (var go in root.SelfAndDescendants())
                        yield return go;
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            if (destroyed) yield break;
            yield return this;
            foreach (var child in _transform.children.ToList())
                foreach (var go in child.gameObject.SelfAndDescendants())
                    yield return go;
        }

        internal void MoveToScene(Scene scene)
        {
            if (_transform.parent != null) return;
            sceneData?.roots.Remove(this);
            bool was = activeInHierarchy;
            sceneData = scene.data;
            sceneData?.roots.Add(this);
            if (!was && activeInHierarchy) RunActivation();
        }

        // ---- lifecycle ----

        /// <summary>While disposed-of scope is open, new objects get no Awake/OnEnable; the creator runs them after.</summary>
        internal static IDisposable Constructing()
        {
            constructing++;
            return new Scope(() => constructing--);
        }

        sealed class Scope : IDisposable
        {
            readonly Action onDispose;
            public Scope(Action onDispose) { this.onDispose = onDispose; }
            public void Dispose() => onDispose();
        }

        /// <summary>Awake and OnEnable for every active component of this object and its children that has not had them.</summary>
        internal void RunActivation()
        {
            if (constructing > 0 || !activeInHierarchy) return;
            foreach (var c in components.ToList())
            {
                if (c.destroyed || !(c is Behaviour b)) continue;
                if (b is MonoBehaviour mb && !mb.awoken)
                {
                    mb.awoken = true;
                    mb.Call(LifecycleMethod.Awake);
                    if (!activeInHierarchy) return;
                }
                if (b.enabled && !b.isLive && !b.destroyed)
                {
                    b.isLive = true;
                    (b as MonoBehaviour)?.Call(LifecycleMethod.OnEnable);
                }
            }
            foreach (var child in _transform.children.ToList())
                if (child.gameObject._activeSelf) child.gameObject.RunActivation();
        }

        internal void RunDeactivation()
        {
            foreach (var child in _transform.children.ToList())
                if (child.gameObject._activeSelf) child.gameObject.RunDeactivation();
            foreach (var c in components.ToList())
            {
                if (c is Behaviour b && b.isLive)
                {
                    b.isLive = false;
                    (b as MonoBehaviour)?.Call(LifecycleMethod.OnDisable);
                }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) RunDeactivation();
            foreach (var go in SelfAndDescendants().Reverse().ToList())
            {
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) mb.Call(LifecycleMethod.OnDestroy);
                foreach (var c in go.components) c.MarkDestroyed();
                go.MarkDestroyed();
            }
            _transform.DetachFromParent();
            sceneData?.roots.Remove(this);
        }

        void MarkDestroyed() => base.DestroyNow();
    }
}
