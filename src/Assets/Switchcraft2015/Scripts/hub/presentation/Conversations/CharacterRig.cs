/*
 * Builds a character from slots. Each named expression lists which item each slot should show.
 * Configure finds the expression by name and passes each slot its listed item, or null so the slot
 * hides everything. An empty or unknown name falls back to the first expression.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.hub {
    public class CharacterRig : MonoBehaviour {

        public List<CharacterRigSlot> slots;
        public List<CharacterExpressionConfig> expressions;

        public void Configure(string expression) {
            if (string.IsNullOrEmpty(expression)) {
                ShowFirstExpression();
                return;
            }
            CharacterExpressionConfig expressionConfig = expressions.Find((CharacterExpressionConfig e) => e.name == expression);
            if (expressionConfig == null) {
                SBDebug.LogError("Can't find expression with name " + expression + " for character " + name);
                ShowFirstExpression();
                return;
            }
            foreach (CharacterRigSlot slot in slots) {
                // Slots that the expression does not list get null, which hides all of their
                // children.
                CharacterSlotConfig slotConfig = expressionConfig.itemsUsed.Find((CharacterSlotConfig iu) => iu.slot == slot);
                RectTransform item = slotConfig != null ? slotConfig.item : null;
                slot.Configure(item);
            }
        }

        /// <summary>
        /// The recursion goes at most one level deep, since the first expression's own name is
        /// always found by Configure.
        /// </summary>
        private void ShowFirstExpression() {
            if (expressions.Count > 0 && !string.IsNullOrEmpty(expressions[0].name)) {
                Configure(expressions[0].name);
            }
            else {
                SBDebug.LogError("No expressions or first expression name is empty");                
                // With no usable expression, every slot is given null, so the character shows no
                // items.
                slots.ForEach((CharacterRigSlot s) => {
                    s.Configure(null);
                });
            }
        }
    }

    /// <summary>
    /// Serializable so expressions and their slot-to-item pairs can be edited in the inspector on
    /// the rig.
    /// </summary>
    [Serializable]
    public class CharacterExpressionConfig {
        public string name;
        public List<CharacterSlotConfig> itemsUsed;
    }

    [Serializable]
    public class CharacterSlotConfig {
        public CharacterRigSlot slot;
        public RectTransform item;
    }
}
