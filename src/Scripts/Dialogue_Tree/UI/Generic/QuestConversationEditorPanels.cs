/*
 * Provides one editor panel per kind of dialogue step, each built on
 * BaseQuestConversationEditorPanel. Configure shows a panel only when its IsApplicable accepts the
 * step, then fills the controls from the step. ApplyChanges writes the control values back into a
 * step the panel accepts. Text fields reach the step only through ApplyChanges. The audio and
 * draw-symbol dropdowns instead write straight into the step given to Configure, through listeners
 * attached there. The general panel also raises changeStepTypeSignal when the user picks another
 * step type.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public abstract class BaseQuestConversationEditorPanel : MonoBehaviour {
        /// <summary>
        /// Hiding a panel that does not apply to the step is what decides which panels the user
        /// sees for a given step.
        /// </summary>
        public void Configure(DialogueStepConfig step) {
            bool applicable = IsApplicable(step);
            gameObject.SetActive(applicable);

            if (applicable) {
                ConfigureInternal(step);
            }
        }

        /// <summary>
        /// Applicability is checked again here, so a hidden panel cannot overwrite fields of a step
        /// it does not handle.
        /// </summary>
        public void ApplyChanges(ref DialogueStepConfig step) {
            if (IsApplicable(step)) {
                ApplyChangesInternal(ref step);
            }
        }

        protected abstract void ConfigureInternal(DialogueStepConfig step);

        protected abstract void ApplyChangesInternal(ref DialogueStepConfig step);

        protected abstract bool IsApplicable(DialogueStepConfig step);
    }

    public class QuestConversationEditorAudioPanel : BaseQuestConversationEditorPanel {
        public TMP_Dropdown soundDropdown;
        public TMP_Dropdown musicDropdown;

        public InputField delayInputField;

        protected override void ConfigureInternal(DialogueStepConfig step) {
            // Index 0 stands for no reference and stores null. For example, picking index 3 of the
            // sounds list stores sounds[3].
            CreateDropDown(soundDropdown, StoryConstants.sounds, (keyIndex) => { step.audio.soundReference = keyIndex > 0 ? StoryConstants.sounds[keyIndex] : null; } );
            CreateDropDown(musicDropdown, StoryConstants.musics, (keyIndex) => { step.audio.musicReference = keyIndex > 0 ? StoryConstants.musics[keyIndex] : null; } );
            // The listeners are attached before these assignments, so setting the value can invoke
            // them and write back the reference that the index maps to. An empty stored reference
            // maps to index 0.
            soundDropdown.value = string.IsNullOrEmpty(step.audio.soundReference) ? 0 : StoryConstants.sounds.IndexOf(step.audio.soundReference);
            musicDropdown.value = string.IsNullOrEmpty(step.audio.musicReference) ? 0 : StoryConstants.musics.IndexOf(step.audio.musicReference);
            delayInputField.text = step.audio.delay.ToString();
        }

        /// <summary>
        /// Old listeners are removed first, so configuring the panel again leaves only one
        /// listener, which holds the newest step.
        /// </summary>
        private void CreateDropDown(TMP_Dropdown dropDown, List<string> audioReferences, UnityEngine.Events.UnityAction<int> saveAction) {
            dropDown.options = audioReferences.Select(m => new TMP_Dropdown.OptionData { text = m }).ToList();
            
            dropDown.onValueChanged.RemoveAllListeners();
            dropDown.onValueChanged.AddListener(saveAction);
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            // When the text does not parse, TryParse sets delay to 0, so bad input is saved as a 0
            // delay.
            float delay = 0f;
            float.TryParse(delayInputField.text, out delay);
            step.audio.delay = delay;
        }

        protected override bool IsApplicable(DialogueStepConfig step) {
            return step.GetAction() == StoryConstants.Action.Audio;
        }
    }

    public class QuestConversationEditorConditionsPanel : BaseQuestConversationEditorPanel {
        public InputField conditionsInputField;
        
        protected override void ConfigureInternal(DialogueStepConfig step) {
            conditionsInputField.text = step.condition;
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            step.condition = conditionsInputField.text;
        }

        /// <summary>
        /// Shown for every step type except Choice and DiscussAllGate.
        /// </summary>
        protected override bool IsApplicable(DialogueStepConfig step) {
            DialogueStepType type = DialogueStepUtils.GetStepType(step);
            return type != DialogueStepType.Choice && type != DialogueStepType.DiscussAllGate;
        }
    }

    public class QuestConversationEditorConsequencePanel : BaseQuestConversationEditorPanel {
        public InputField popupInputField;
        public InputField consequenceIdInputField;

        protected override void ConfigureInternal(DialogueStepConfig step) {
            popupInputField.text = step.consequence.popup;
            consequenceIdInputField.text = step.consequence.id;
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            step.consequence.popup = popupInputField.text;
            step.consequence.id = consequenceIdInputField.text;
        }

        protected override bool IsApplicable(DialogueStepConfig step) {
            return step.GetAction() == StoryConstants.Action.Consequence;
        }
    }

    public class QuestConversationEditorDiscussAllGatePanel : BaseQuestConversationEditorPanel {
        public InputField choiceNodeIdInputField;

        protected override void ConfigureInternal(DialogueStepConfig step) {
            choiceNodeIdInputField.text = step.discussAllGate.choiceNodeId.ToString();
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            // Text that does not parse as an int stores choiceNodeId 0.
            int nodeId;
            int.TryParse(choiceNodeIdInputField.text, out nodeId);
            step.discussAllGate.choiceNodeId = nodeId;
        }

        protected override bool IsApplicable(DialogueStepConfig step) {
            // Applicability comes from the step's IsGate flag rather than from its action.
            return step.IsGate;
        }
    }

    public class QuestConversationEditorDrawSymbolPanel : BaseQuestConversationEditorPanel {
        public TMP_Dropdown assetDropdown;
        public InputField titleInputField;
        public InputField startingDialogInputField;
        public InputField retryDialogInputField;
        public InputField successDialogInputField;

        protected override void ConfigureInternal(DialogueStepConfig step) {
            titleInputField.text = step.drawSymbol.titleText;
            startingDialogInputField.text = step.drawSymbol.startingDialog;
            retryDialogInputField.text = step.drawSymbol.retryDialog;
            successDialogInputField.text = step.drawSymbol.successDialog;

            // The dropdown shows the level keys, but a selection stores the mapped asset path
            // rather than the key.
            var levelMap = StoryConstants.drawSymbolLevels;
            string[] keys = levelMap.Keys.ToArray();
            assetDropdown.options = keys.Select(assetName => new TMP_Dropdown.OptionData { text = assetName }).ToList();

            assetDropdown.onValueChanged.RemoveAllListeners();
            assetDropdown.onValueChanged.AddListener((keyIndex) => {
                step.drawSymbol.drawSymbolAssetPath = levelMap[keys[keyIndex]];
            });

            // Looks up the stored path by value. If several keys map to that path, the last one
            // found wins. If none match, the dropdown keeps whatever value it had before.
            if (!string.IsNullOrEmpty(step.drawSymbol.drawSymbolAssetPath)) {
                foreach (var pair in levelMap) {
                    if (pair.Value == step.drawSymbol.drawSymbolAssetPath) {
                        assetDropdown.value = Array.IndexOf(keys, pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// The asset path is not set here, because the dropdown listener has already written it.
        /// </summary>
        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            step.drawSymbol.titleText = titleInputField.text;
            step.drawSymbol.startingDialog = startingDialogInputField.text;
            step.drawSymbol.retryDialog = retryDialogInputField.text;
            step.drawSymbol.successDialog = successDialogInputField.text;
        }

        protected override bool IsApplicable(DialogueStepConfig step) {
            return step.GetAction() == StoryConstants.Action.DrawSymbol;
        }
    }

    /// <summary>
    /// Holds the controls for one item row of the find-object panel and has no logic of its own.
    /// </summary>
    public class QuestConversationEditorFindObjectItemPanel : MonoBehaviour {
        public Toggle isRequiredToggle;
        public Toggle isVisibleToggle;
        public TMP_Dropdown itemDropdown;
        public InputField triviaInputField;
    }

    public class QuestConversationEditorFindObjectPanel : BaseQuestConversationEditorPanel {
        public TMP_Dropdown speakerDropdown;
        public List<QuestConversationEditorFindObjectItemPanel> itemPanels;
        
        /// <summary>
        /// Rows are matched to the step's items by index, so the step must not have more items than
        /// there are itemPanels.
        /// </summary>
        protected override void ConfigureInternal(DialogueStepConfig step) {
            var speakers = EnumUtils.GetValues<StoryConstants.Character>().ConvertAll(enm => enm.ToString());
            speakerDropdown.options = speakers.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
            speakerDropdown.value = string.IsNullOrEmpty(step.findObject.speaker) ? 0 : speakers.IndexOf(step.findObject.speaker);

            var items = EnumUtils.GetValues<StoryConstants.Item>().ConvertAll(enm => enm.ToString());
            int i = 0;
            for (; i < step.findObject.items.Count; ++i) {
                var item = step.findObject.items[i];

                itemPanels[i].itemDropdown.options = items.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
                itemPanels[i].itemDropdown.value = string.IsNullOrEmpty(item.item) ? 0 : items.IndexOf(item.item);
                itemPanels[i].isRequiredToggle.isOn = item.isRequired;
                itemPanels[i].isVisibleToggle.isOn = item.isVisible;
                itemPanels[i].triviaInputField.text = item.trivia;
            }

            // Rows left over after the step's items are reset to index 0 with both toggles off and
            // empty trivia.
            for (; i < itemPanels.Count; i++) {
                itemPanels[i].itemDropdown.options = items.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
                itemPanels[i].itemDropdown.value = 0;
                itemPanels[i].isRequiredToggle.isOn = false;
                itemPanels[i].isVisibleToggle.isOn = false;
                itemPanels[i].triviaInputField.text = string.Empty;
            }
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            // The speaker is stored as the text of the selected option, which is the enum member
            // name.
            step.findObject.speaker = speakerDropdown.options[speakerDropdown.value].text;

            // The item list is rebuilt from the rows. A row at index 0 counts as empty and is
            // skipped, so the first Item enum entry can never be stored. For example, rows at 2, 0
            // and 5 store two items.
            step.findObject.items.Clear();
            foreach (QuestConversationEditorFindObjectItemPanel itemPanel in itemPanels) {
                if (itemPanel.itemDropdown.value == 0) continue;

                var itemConfig = new FindObjectConfig.ItemConfig {
                                                                     isRequired = itemPanel.isRequiredToggle.isOn,
                                                                     isVisible = itemPanel.isVisibleToggle.isOn,
                                                                     item = itemPanel.itemDropdown.options[itemPanel.itemDropdown.value].text,
                                                                     trivia = itemPanel.triviaInputField.text
                                                                 };
                step.findObject.items.Add(itemConfig);
            }
        }
        
        protected override bool IsApplicable(DialogueStepConfig step) {
            return step.GetAction() == StoryConstants.Action.FindObject;
        }
    }
    
    public class QuestConversationEditorGeneralPanel : BaseQuestConversationEditorPanel {
        /// <summary>
        /// Raised with the newly chosen step type. The panel does not change the step's type
        /// itself.
        /// </summary>
        public Alsanor.Signals.Signal<DialogueStepType> changeStepTypeSignal = new Alsanor.Signals.Signal<DialogueStepType>();

        public TMP_Dropdown locationDropdown;
        public TMP_Dropdown stepTypeDropdown;
        
        protected override void ConfigureInternal(DialogueStepConfig step) {
            var locations = EnumUtils.GetValues<StoryConstants.Location>().ConvertAll(enm => enm.ToString());
            locationDropdown.options = locations.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
            locationDropdown.value = string.IsNullOrEmpty(step.location) ? 0 : locations.IndexOf(step.location);

            DialogueStepType stepType = DialogueStepUtils.GetStepType(step);
            // Types in UNCHANGEABLE_TYPES hide the type dropdown. The dropdown never offers those
            // types for other steps either.
            if (UNCHANGEABLE_TYPES.Contains(stepType)) {
                stepTypeDropdown.gameObject.SetActive(false);
            }
            else {
                stepTypeDropdown.gameObject.SetActive(true);
                var stepTypes = EnumUtils.GetValues<DialogueStepType>().FindAll(type => !UNCHANGEABLE_TYPES.Contains(type)).ConvertAll(enm => enm.ToString());
                stepTypeDropdown.options = stepTypes.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
                // Listeners are removed before the value is set, so showing the current type does
                // not dispatch changeStepTypeSignal.
                stepTypeDropdown.onValueChanged.RemoveAllListeners();
                stepTypeDropdown.value = stepTypes.IndexOf(stepType.ToString());

                stepTypeDropdown.onValueChanged.AddListener((val) => {
                                                                DialogueStepType newStepType;
                                                                EnumUtils.TryParseEnum(stepTypeDropdown.options[val].text, out newStepType);
                                                                changeStepTypeSignal.Dispatch(newStepType);
                                                            });
            }
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            step.location = locationDropdown.options[locationDropdown.value].text;
            // Choosing PREVIOUS saves an empty location instead of the name PREVIOUS.
            if (step.location == StoryConstants.Location.PREVIOUS.ToString()) step.location = string.Empty;
        }
        
        protected override bool IsApplicable(DialogueStepConfig step) {
            // Always shown, so every step can have its location edited.
            return true;
        }

        private static readonly List<DialogueStepType> UNCHANGEABLE_TYPES = new List<DialogueStepType> {
                                                                              DialogueStepType.Choice
                                                                          };
    }

    public class QuestConversationEditorShowItemPanel : BaseQuestConversationEditorPanel {
        public TMP_Dropdown itemDropdown;
        public TMP_Dropdown speakerDropdown;
        public InputField triviaInputField;

        protected override void ConfigureInternal(DialogueStepConfig step) {
            var itemValues = EnumUtils.GetValues<StoryConstants.Item>().ConvertAll(enm => enm.ToString());
            itemDropdown.options = itemValues.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
            // When the item or speaker is empty, index 0 is shown. ApplyChanges then stores that
            // option's text, so an empty field is saved as the first enum name.
            itemDropdown.value = string.IsNullOrEmpty(step.showItem.item) ? 0 : itemValues.IndexOf(step.showItem.item);

            var speakers = EnumUtils.GetValues<StoryConstants.Character>().ConvertAll(enm => enm.ToString());
            speakerDropdown.options = speakers.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
            speakerDropdown.value = string.IsNullOrEmpty(step.showItem.speaker) ? 0 : speakers.IndexOf(step.showItem.speaker);
            
            triviaInputField.text = step.showItem.trivia;
        }

        protected override void ApplyChangesInternal(ref DialogueStepConfig step) {
            step.showItem.item = itemDropdown.options[itemDropdown.value].text;
            step.showItem.speaker = speakerDropdown.options[speakerDropdown.value].text;
            step.showItem.trivia = triviaInputField.text;
        }
        
        protected override bool IsApplicable(DialogueStepConfig step) {
            return step.GetAction() == StoryConstants.Action.ShowItem;
        }
    }    
}
