/*
 * Binds one string field of an objective config object to a text input through reflection, and
 * writes each change straight back into that field.
 */
using System.Reflection;
using TMPro;
using UnityEngine;

namespace PuzzleCore
{
    public class ObjectiveConfigStringDrawer : View
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TextMeshProUGUI fieldName;
        
        private object obj;
        private FieldInfo field;
        
        public void Init(object obj, FieldInfo field)
        {
            this.obj = obj;
            this.field = field;
            // A null string shows as an empty field.
            inputField.text = (string)field.GetValue(obj) ?? string.Empty;
            inputField.onValueChanged.AddListener(OnValueChanged);
            fieldName.text = field.Name;
        }

        private void OnValueChanged(string val)
        {
            // This runs on every keystroke, so the config always holds the current text.
            field.SetValue(obj, val);
        }
    }
}
