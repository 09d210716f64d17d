/*
 * Builds a debug modal with one row per consequence step across all chapters, each with a toggle
 * that stores an on/off flag in PlayerPrefs. OnPostConstruct loads each chapter config, flattens
 * its quests to quest and consequence id pairs via GetAllConsequences, and clones the row prefab
 * per pair.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using Object = UnityEngine.Object;

namespace alsanor.switchcraft.hub
{
    public class DebugConsequencesRoot : AnimatedModalSceneRoot {
        public Button clearButton, closeButton;
        public RectTransform container;
        public DebugConsequencesPanel consequencePanelPrefab;

        [Inject]
        protected CommandFactory _commandFactory;

        [Inject]
        protected ChapterModel _chapterModel;

        private readonly List<DebugConsequencesPanel> _consequencePanels = new List<DebugConsequencesPanel>();

        public override void OnPostConstruct() {
            base.OnPostConstruct();
            closeButton.AddClickListener(Dismiss);
            // Setting isOn to false raises onValueChanged on toggles that were on, so their
            // listeners also write 0 to PlayerPrefs.
            clearButton.AddClickListener(() => {
                _consequencePanels.ForEach(p => p.toggle.isOn = false);
            });
            // The template is enabled only while cloning so the copies start active, then disabled
            // again so it stays hidden.
            consequencePanelPrefab.gameObject.SetActive(true);
            foreach (ChapterListElementConfig chapter in _chapterModel.chapterList.chapters) {
                ChapterConfig chapterConfig = _commandFactory.Get<LoadChapterConfigCommand>().Execute(chapter.id);
                var allConsequences = GetAllConsequences(chapterConfig.quests);
                for (int i = 0; i < allConsequences.Count; i++) {
                    var questAndConsequence = allConsequences[i];
                    var panel = Instantiate(consequencePanelPrefab);
                    panel.transform.SetParent(container, false);
                    panel.questLabel.text = questAndConsequence.quest;
                    panel.consequenceLabel.text = questAndConsequence.consequence;
                    // A missing key reads as 0, so an unset consequence shows off; only a stored 1
                    // is on.
                    panel.toggle.isOn = PlayerPrefs.GetInt(GetConsequenceKey(questAndConsequence.consequence), 0) == 1;
                    // The lambda captures this iteration's pair, so each toggle writes and saves
                    // its own key.
                    panel.toggle.onValueChanged.AddListener(val => {
                        PlayerPrefs.SetInt(GetConsequenceKey(questAndConsequence.consequence), val ? 1 : 0);
                        PlayerPrefs.Save();
                    });
                    _consequencePanels.Add(panel);
                }
            }
            consequencePanelPrefab.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps steps in quest and step order, only those of type Consequence; none gives an empty
        /// list and no rows.
        /// </summary>
        private static List<QuestAndConsequence> GetAllConsequences(List<QuestConfig> quests) {
            var allConsequences = new List<QuestAndConsequence>();
            foreach (QuestConfig quest in quests) {
                foreach (DialogueStepConfig step in quest.conversation.dialogueSteps) {
                    if (DialogueStepUtils.GetStepType(step) == DialogueStepType.Consequence) {
                        allConsequences.Add(new QuestAndConsequence {quest = quest.id, consequence = step.consequence.id});
                    }
                }
            }
            return allConsequences;
        }
        
        /// <summary>
        /// Example: consequence id "met_guard" gives "CONSEQUENCE_met_guard"; a repeated id shares
        /// one stored flag.
        /// </summary>
        public static string GetConsequenceKey(string option) {
            return "CONSEQUENCE_" + option;
        }
        
        private struct QuestAndConsequence {
            public string quest;
            public string consequence;
        }
    }
}
