/*
 * Builds editor form controls at runtime by cloning serialized template widgets through
 * Obj.Create, either into baseContainer or into a given parent. Callers compose columns and rows
 * with the group factories, fill them with dropdowns, inputs, buttons, toggles, labels and images,
 * and attach their own listeners. Clear strips listeners from every control under baseContainer,
 * inactive ones included, before destroying its children, so the next build starts empty.
 * AddIntegerFieldsFromConfig uses reflection to create one integer input per public int field of
 * any object, and writes edits straight back into that object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleCore
{
    public class LevelEditorAdditionalConfigView : View
    {
        [SerializeField]
        private VerticalLayoutGroup verticalGroupTemplate;
        [SerializeField]
        private VerticalLayoutGroup verticalGroupWithLabelAndButtonTemplate;
        [SerializeField]
        private HorizontalLayoutGroup horizontalLayoutGroup;
        [SerializeField]
        private TMP_Dropdown dropdownTemplate;
        [SerializeField]
        private TMP_Dropdown dropdownWithImageTemplate;
        [SerializeField]
        private TMP_InputField inputFieldTemplate;
        [SerializeField]
        private Button buttonTemplate;
        [SerializeField]
        private Toggle toggleTemplate;
        [SerializeField]
        private TextMeshProUGUI labelTemplate;
        [SerializeField]
        private Image imageTemplate;

        [SerializeField] private GameObject baseContainer;

        public VerticalLayoutGroup CreateVerticalGroup(GameObject parent = null, string label = null, bool removeButton = false)
        {
            // The labelled template is used when a label, a remove button or both are wanted. The
            // plain template is used when neither is set.
            bool withLabelAndButton = label != null || removeButton;
            VerticalLayoutGroup template = withLabelAndButton ? verticalGroupWithLabelAndButtonTemplate : verticalGroupTemplate;
            // A null parent defaults to baseContainer, which places the group where Clear will
            // later find and destroy it.
            VerticalLayoutGroup verticalLayoutGroup = Obj.Create(template, parent ?? baseContainer);

            if (withLabelAndButton)
            {
                if (label != null)
                {
                    // Sets the first TextMeshProUGUI found under the group.
                    verticalLayoutGroup.GetComponentInChildren<TextMeshProUGUI>().text = label;
                }
                else
                {
                    // A remove button was requested without a label, so the template's title is
                    // hidden.
                    verticalLayoutGroup.GetComponentInChildren<TextMeshProUGUI>().gameObject.SetActive(false);
                }

                if (!removeButton)
                {
                    // Only a label was requested, so the template's button is hidden. For example,
                    // label "Spawns" with removeButton false gives a titled group with no button.
                    verticalLayoutGroup.GetComponentInChildren<Button>().gameObject.SetActive(false);
                }
            }
            return verticalLayoutGroup;
        }

        public HorizontalLayoutGroup CreateHorizontalGroup(string label = null, GameObject parent = null, TextAlignmentOptions alignment = TextAlignmentOptions.Left)
        {
            HorizontalLayoutGroup layoutGroup = Obj.Create(horizontalLayoutGroup, parent ?? baseContainer);
            if (label != null)
            {
                // The label also names the GameObject. Because it is created first, the label is
                // the row's first child, and controls added later follow it.
                layoutGroup.name = label;
                CreateLabel(layoutGroup.gameObject, label, alignment);
            }
            return layoutGroup;
        }

        public TMP_Dropdown CreateDropdown(GameObject parent, IEnumerable<string> options)
        {
            TMP_Dropdown dropdown = Obj.Create(dropdownTemplate, parent);
            // Each string becomes a plain option, and option indices follow the enumeration order.
            dropdown.options = options.Select(o => new TMP_Dropdown.OptionData(o)).ToList();
            return dropdown;
        }

        public TMP_Dropdown CreateDropdownWithImages(GameObject parent, IEnumerable<TMP_Dropdown.OptionData> options)
        {
            TMP_Dropdown dropdown = Obj.Create(dropdownWithImageTemplate, parent);
            dropdown.options = options.ToList();
            return dropdown;
        }

        public TMP_InputField CreateInputField(GameObject parent, string labelText = null, string value = null)
        {
            if (labelText != null)
            {
                // With a label, the field goes into a new row that holds a right-aligned label
                // followed by the field. The field's parent is then that row, not the given
                // parent.
                parent = CreateHorizontalGroup(labelText, parent, TextAlignmentOptions.Right).gameObject;
            }
            TMP_InputField inputField = Obj.Create(inputFieldTemplate, parent);
            // A null value keeps the template's text.
            if (value != null)
            {
                inputField.text = value;
            }
            return inputField;
        }

        public Button CreateButton(GameObject parent, string labelText, float labelFontSize = -1)
        {
            Button button = Obj.Create(buttonTemplate, parent);
            var text = button.GetComponentInChildren<TextMeshProUGUI>();
            text.text = labelText;
            // -1 means "keep the template's size". Any larger value, including 0, is applied.
            if (labelFontSize > -1)
            {
                text.fontSize = labelFontSize;
            }
            return button;
        }

        public Toggle CreateToggle(GameObject parent, string labelText = null, float labelFontSize = -1)
        {
            Toggle toggle = Obj.Create(toggleTemplate, parent);
            // Without labelText the template caption stays as it is, and labelFontSize is ignored.
            if (labelText != null)
            {
                var text = toggle.GetComponentInChildren<TextMeshProUGUI>();
                text.text = labelText;
                if (labelFontSize > -1)
                {
                    text.fontSize = labelFontSize;
                }
            }
            return toggle;
        }

        public TextMeshProUGUI CreateLabel(GameObject parent, string labelText, TextAlignmentOptions alignment = TextAlignmentOptions.Left, float labelFontSize = -1)
        {
            TextMeshProUGUI label = Obj.Create(labelTemplate, parent);
            label.text = labelText;
            label.alignment = alignment;
            if (labelFontSize > -1)
            {
                label.fontSize = labelFontSize;
            }
            return label;
        }

        public Image CreateImage(GameObject parent, Sprite sprite)
        {
            Image image = Obj.Create(imageTemplate, parent);
            image.sprite = sprite;
            return image;
        }

        public void Clear()
        {
            // Passing true includes inactive children, so hidden controls are unhooked as well.
            foreach (TMP_Dropdown dropdown in baseContainer.GetComponentsInChildren<TMP_Dropdown>(true))
            {
                RemoveAllListeners(dropdown.onValueChanged);
            }

            foreach (TMP_InputField inputField in baseContainer.GetComponentsInChildren<TMP_InputField>(true))
            {
                RemoveAllListeners(inputField.onEndEdit, inputField.onSubmit, inputField.onValueChanged);
            }

            foreach (Button button in baseContainer.GetComponentsInChildren<Button>(true))
            {
                RemoveAllListeners(button.onClick);
            }

            foreach (Toggle toggle in baseContainer.GetComponentsInChildren<Toggle>(true))
            {
                RemoveAllListeners(toggle.onValueChanged);
            }

            Obj.DestroyChildren(baseContainer);
        }

        /// <summary>
        /// Takes several events so the three events of an input field can be cleared in one call.
        /// </summary>
        private void RemoveAllListeners(params UnityEngine.Events.UnityEventBase[] events)
        {
            foreach (UnityEngine.Events.UnityEventBase unityEvent in events) {unityEvent.RemoveAllListeners();}
        }

        public void AddIntegerFieldsFromConfig(object config, VerticalLayoutGroup verticalLayoutGroup)
        {
            // Only public instance fields are considered. Properties and fields of any other type
            // are skipped.
            FieldInfo[] fields = config.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                if (field.FieldType != typeof(int)) { continue; }
                // The field name becomes the label and its current value seeds the input. For
                // example, a field moves = 20 shows "moves" next to "20".
                TMP_InputField inputField = CreateInputField(verticalLayoutGroup.gameObject, field.Name, field.GetValue(config).ToString());
                inputField.characterValidation = TMP_InputField.CharacterValidation.Integer;
                // The lambda captures this iteration's field, so each input writes only to its own
                // field. The text is parsed with int.Parse when editing ends.
                inputField.onEndEdit.AddListener(value => { field.SetValue(config, int.Parse(value)); });
            }
        }
    }
}
