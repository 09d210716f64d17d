// Stand-in for UnityEngine.UI's controls: Selectable, Button, Toggle, ToggleGroup, Slider and Scrollbar, with
// Unity's rules: a control reacts only while active and interactable (a disabled CanvasGroup above it blocks it
// too), a press selects it in the EventSystem, a click presses a button or flips a toggle, a toggle group keeps one
// toggle on, a press or drag on a slider moves it, values are clamped and changes fire the control's event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable, and no enabled CanvasGroup on it or above it says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every enabled CanvasGroup up to the root counts here; in Unity, a group with
            // ignoreParentGroups set stops the search above it.
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.interactable)) return false;
            return true;
        }

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get { return m_Group; }
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // The group's rules apply here even while the group itself is disabled, whereas Unity
            // enforces them only while the group is active and enabled.
            if (m_Group != null && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff = false;
        readonly List<Toggle> toggles = new List<Toggle>();

        internal bool allowSwitchOff => m_AllowSwitchOff;

        internal void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle)) toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);

        internal bool AnyTogglesOn() => toggles.Any(t => t.isOn);

        /// <summary>Turns the other toggles of the group off.</summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // There is no check here that the toggle belongs to this group; Unity throws an
            // ArgumentException when it does not.
            foreach (var t in toggles.ToList())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        /// <summary>At start, as Unity: one toggle on unless switching off is allowed, and never more than one.</summary>
        protected override void Start()
        {
            if (!m_AllowSwitchOff && !AnyTogglesOn() && toggles.Count != 0)
            {
                toggles[0].isOn = true;
                NotifyToggleOn(toggles[0]);
            }
            var on = toggles.Where(t => t.isOn).ToList();
            foreach (var t in on.Skip(1)) t.isOn = false;
            base.Start();
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers = false;
        [SerializeField] float m_Value;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get { return m_WholeNumbers ? Mathf.RoundToInt(m_Value) : m_Value; }
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_WholeNumbers) v = Mathf.RoundToInt(v);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            // Every press moves the value to the pointer here; Unity keeps the value, and drags
            // from an offset, when the press lands on the handle.
            OnDrag(eventData);
        }

        /// <summary>As Unity's slider (left to right): the value from the pointer's place along its rectangle.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
            var rt = (RectTransform)transform;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, eventData.position, GetComponentInParent<Canvas>()?.worldCamera, out var world);
            var r = rt.rect;
            // The value is measured across the slider's own rectangle, where Unity uses the
            // rectangle of its handle area or fill area. For example, with a rect at x -50 and
            // width 100, a pointer at local x 0 gives t 0.5, so 0.5 on a 0 to 1 slider. Lerp
            // clamps t, so a point past either edge gives the minimum or the maximum.
            value = Mathf.Lerp(m_MinValue, m_MaxValue, (rt.InverseTransformPoint(world).x - r.x) / r.width);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public float value
        {
            get { return m_Value; }
            // This scrollbar has no onValueChanged, so a change only stores the clamped value;
            // Unity's scrollbar also fires its event.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}
