// Stand-in for UnityEngine.UI.InputField (the legacy text field): its text, focused while the EventSystem has it
// selected, and typing from the host (UnityEngine.StandIn.TextEntry), all text replaced by the first character
// typed after it is focused, as Unity selects all on focus.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, StandIn.ITypingTarget
    {
        [SerializeField] string m_Text = "";
        bool focused;
        bool replaceAll;

        public string text
        {
            get { return m_Text; }
            set { m_Text = (value ?? "").Replace("\0", string.Empty); }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            focused = replaceAll = IsActive() && IsInteractable();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            focused = false;
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) Select();
        }

        void StandIn.ITypingTarget.Type(char c)
        {
            if (focused) text = StandIn.TextEntry.Edit(m_Text, ref replaceAll, c, (t, i, ch) => ch);
        }

        void StandIn.ITypingTarget.Submit() => focused = false;
    }
}
