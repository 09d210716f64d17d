// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part attached to a GameObject, and one that
// can be enabled or disabled (OnEnable/OnDisable follow the enabled flag while the object is active).

namespace UnityEngine
{
    /// <summary>
    /// A component keeps the GameObject it is attached to and hands its lookups to it, and
    /// destroying one runs OnDisable and OnDestroy for it alone. Destroying a Transform here
    /// destroys its whole object, whereas Unity refuses and logs an error.
    /// </summary>
    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go) => _gameObject = go;

        internal void MarkDestroyed() => base.DestroyNow();

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
        }

        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);

        /// <summary>Destroying a component: OnDisable and OnDestroy for it alone, then it leaves its object.</summary>
        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform)
            {
                _gameObject.DestroyNow();
                return;
            }
            if (this is Behaviour b && b.isLive)
            {
                b.isLive = false;
                (b as MonoBehaviour)?.Call(LifecycleMethod.OnDisable);
            }
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.awoken) mb.Call(LifecycleMethod.OnDestroy);
            }
            base.DestroyNow();
            _gameObject?.RemoveComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool isLive;     // OnEnable has run and OnDisable has not

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value && !isLive)
                {
                    isLive = true;
                    (this as MonoBehaviour)?.Call(LifecycleMethod.OnEnable);
                }
                else if (!value && isLive)
                {
                    isLive = false;
                    (this as MonoBehaviour)?.Call(LifecycleMethod.OnDisable);
                }
            }
        }

        internal void SetEnabledSilently(bool value) => _enabled = value;

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }
}
