// Stand-in for TextMeshPro's TMP_InputField: its text and events as TextMeshPro fires them. Selecting it in the
// EventSystem (a press, Select, ActivateInputField) focuses it (onSelect); typing from the host
// (UnityEngine.StandIn.TextEntry) goes through onValidateInput, else the character validation, and the first
// character after focus replaces all text, as TextMeshPro selects all on focus; Enter sends onSubmit and ends the
// edit; ending the edit sends onEndEdit; losing the selection sends onDeselect.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, UnityEngine.StandIn.ITypingTarget
    {
        public enum CharacterValidation { None = 0, Integer = 2 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] string m_Text = "";
        [SerializeField] CharacterValidation m_CharacterValidation;
        [SerializeField] TMP_FontAsset m_GlobalFontAsset;
        bool m_AllowInput;
        bool replaceAll;

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
        public UnityEvent<string> onSubmit { get; } = new UnityEvent<string>();
        public UnityEvent<string> onSelect { get; } = new UnityEvent<string>();
        public UnityEvent<string> onDeselect { get; } = new UnityEvent<string>();
        public OnValidateInput onValidateInput { get; set; }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set { m_CharacterValidation = value; }
        }

        /// <summary>The font the field's text uses; TextMeshPro's default font when none was set.</summary>
        public TMP_FontAsset fontAsset
        {
            get { return m_GlobalFontAsset != null ? m_GlobalFontAsset : TMP_FontAsset.Default; }
            set { m_GlobalFontAsset = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = (value ?? "").Replace("\0", string.Empty);
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }


        public void ActivateInputField()
        {
            var es = EventSystem.current;
            if (m_AllowInput || !IsActive() || !IsInteractable() || es == null) return;
            m_AllowInput = replaceAll = true;
            if (es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        void UnityEngine.StandIn.ITypingTarget.Type(char c)
        {
            if (m_AllowInput) text = UnityEngine.StandIn.TextEntry.Edit(m_Text, ref replaceAll, c, Validate);
        }

        void UnityEngine.StandIn.ITypingTarget.Submit()
        {
            if (!m_AllowInput) return;
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }

        char Validate(string text, int pos, char ch)
        {
            if (onValidateInput != null) return onValidateInput(text, pos, ch);
            if (m_CharacterValidation == CharacterValidation.Integer)
                return ch >= '0' && ch <= '9' || ch == '-' && pos == 0 ? ch : '\0';
            return ch;
        }
    }
}
