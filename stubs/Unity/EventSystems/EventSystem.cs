// Stand-in for UnityEngine.EventSystems: UIBehaviour, the EventSystem (the current one, the selected object, the
// input module it runs each frame), the input modules, the event data and the handler interfaces, and
// ExecuteEvents, which sends an event to the handlers on an object as Unity's input modules do. Here the host plays
// the input module's part: it sends pointer events through ExecuteEvents and selects objects on press.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject selected;
        BaseInputModule module;

        /// <summary>The first enabled event system; setting one that is enabled puts it first.</summary>
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                int index = systems.IndexOf(value);
                if (index <= 0) return;
                systems.RemoveAt(index);
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting { get; private set; }

        public void SetSelectedGameObject(GameObject go) => SetSelectedGameObject(go, new BaseEventData(this));

        /// <summary>Deselects the old selection and selects the new one (IDeselectHandler, ISelectHandler).</summary>
        public void SetSelectedGameObject(GameObject go, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + go + "while already selecting an object.");
                return;
            }
            alreadySelecting = true;
            if (go != selected)
            {
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.deselectHandler);
                selected = go;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            alreadySelecting = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (module) module.DeactivateModule();
            module = null;
            systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>As Unity: the first active module on this object that asks to be active (else the current or first
        /// one) becomes the current module; the current module processes input every frame it stays current.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            var modules = GetComponents<BaseInputModule>().Where(m => m.IsActive()).ToList();
            var next = modules.FirstOrDefault(m => m.ShouldActivateModule()) ?? (modules.Contains(module) ? module : modules.FirstOrDefault());
            if (next != module)
            {
                if (module) module.DeactivateModule();
                module = next;
                if (module) module.ActivateModule();
            }
            else if (module) module.Process();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        public abstract void Process();
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        [SerializeField] bool m_ForceModuleActive;

        public bool forceModuleActive
        {
            get { return m_ForceModuleActive; }
            set { m_ForceModuleActive = value; }
        }

        /// <summary>Asks to be active only when forced: mouse and touch input reach the UI from the host.</summary>
        public override bool ShouldActivateModule() => base.ShouldActivateModule() && m_ForceModuleActive;

        /// <summary>The host sends the pointer events (ExecuteEvents) that this module would make of mouse input.</summary>
        public override void Process() { }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T)) throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data?.GetType(), typeof(T)));
            return (T)(object)data;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag(ValidateEventData<PointerEventData>(e));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag(ValidateEventData<PointerEventData>(e));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        /// <summary>Sends the event to every enabled handler of type T on the object (an active one); an exception in
        /// a handler is logged and the others still run. True if there was a handler.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers)
            {
                try { functor(handler, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to the object, else to its nearest parent that handles it; returns the one that did.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        /// <summary>The object itself or its nearest parent that would handle an event of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root ? root.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        static List<T> Handlers<T>(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return new List<T>();
            return go.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
        }
    }
}
