// Stand-in for TextMeshPro's TMP_Dropdown: options, a value that is clamped and fires onValueChanged when it
// changes, the caption, and the list it shows on click or submit when it sits under a canvas, as TextMeshPro
// builds it from its template: a "Dropdown List" object with a Canvas, one "Item <i>: <text>" per option (a
// DropdownItem with a Toggle, a label and an image) whose click picks that option, and a "Blocker" under the root
// canvas whose click closes the list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }
        }

        /// <summary>
        /// Unlike TextMeshPro's item, this one handles no pointer-enter or cancel events, so cancel
        /// on an item does not close the list.
        /// </summary>
        public class DropdownItem : MonoBehaviour
        {
            [SerializeField] TMP_Text m_Text;
            [SerializeField] Image m_Image;
            [SerializeField] Toggle m_Toggle;

            public TMP_Text text { get { return m_Text; } set { m_Text = value; } }
            public Image image { get { return m_Image; } set { m_Image = value; } }
            public RectTransform rectTransform => transform as RectTransform;
            public Toggle toggle { get { return m_Toggle; } set { m_Toggle = value; } }
        }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        GameObject m_Dropdown;
        GameObject m_Blocker;

        public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set { m_CaptionText = value; RefreshShownValue(); }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public bool IsExpanded => m_Dropdown != null && m_Dropdown.activeSelf;

        public void RefreshShownValue()
        {
            var data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            var canvases = GetComponentsInParent<Canvas>();
            if (canvases.Length == 0) return;

            m_Dropdown = Child("Dropdown List", transform);
            m_Dropdown.AddComponent<Canvas>();
            var content = Child("Content", m_Dropdown.transform).transform;
            Child("Scrollbar", m_Dropdown.transform).AddComponent<Scrollbar>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var data = m_Options[i] ?? new OptionData();
                var go = Child("Item " + i + (data.text != null ? ": " + data.text : ""), content);
                var item = go.AddComponent<DropdownItem>();
                item.toggle = go.AddComponent<Toggle>();
                item.text = Child("Item Label", go.transform).AddComponent<TextMeshProUGUI>();
                item.text.text = data.text;
                item.image = Child("Item Image", go.transform).AddComponent<Image>();
                item.image.sprite = data.image;
                item.image.enabled = data.image != null;
                item.toggle.SetIsOnWithoutNotify(i == m_Value);
                item.toggle.onValueChanged.AddListener(x => OnSelectItem(item.toggle));
            }

            m_Blocker = Child("Blocker", canvases[canvases.Length - 1].transform);
            m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
        }

        /// <summary>
        /// The list and blocker are destroyed at once here, whereas TextMeshPro fades the list out
        /// and destroys it only after that fade.
        /// </summary>
        public void Hide()
        {
            if (m_Dropdown != null) Destroy(m_Dropdown);
            if (m_Blocker != null) Destroy(m_Blocker);
            m_Dropdown = m_Blocker = null;
            Select();
        }

        /// <summary>An item's toggle changed: its place among the items is the value picked.</summary>
        void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.isOn = true;
            // Items here are the only children of Content, so the sibling index is the option
            // itself; TextMeshPro keeps its inactive template item as the first child there and
            // subtracts one.
            value = toggle.transform.GetSiblingIndex();
            Hide();
        }

        protected override void OnDisable()
        {
            if (m_Dropdown != null) Destroy(m_Dropdown);
            if (m_Blocker != null) Destroy(m_Blocker);
            m_Dropdown = m_Blocker = null;
            base.OnDisable();
        }

        static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }
    }
}
