/*
 * Shows how many parts of a quest are done, as a row of checkmarks plus a "completed/total" label.
 */
using TMPro;
using UnityEngine;

namespace alsanor.switchcraft.hub
{
    public class JournalQuestPartsProgressPanel : MonoBehaviour
    {
        public TextMeshProUGUI partsAmountLabel;
        public RectTransform questPartsCheckmarksContainer;
        public JournalQuestPartsCheckmark questPartsCheckmarkPrefab;

        public JournalQuestPartsProgressPanel()
        {
            
        }
        
        public void Configure(int completed, int total)
        {
            // A quest with one part or none hides the whole panel and creates no checkmarks.
            if (total <= 1)
            {
                gameObject.SetActive(false);
                return;
            }
            
            // The template is enabled only while cloning so the copies start active. It is hidden
            // afterwards so it never shows as an extra mark.
            questPartsCheckmarkPrefab.gameObject.SetActive(true);

            for (int i = 0; i < total; i++)
            {
                var questPartsCheckmark = Instantiate(questPartsCheckmarkPrefab);
                questPartsCheckmark.transform.SetParent(questPartsCheckmarksContainer, false);

                // The first `completed` marks are checked. For example, completed 2 and total 4
                // gives two checked marks, two empty ones and the label "2/4".
                bool isPartCompleted = i < completed;
                questPartsCheckmark.Configure(isPartCompleted);
            }
            
            questPartsCheckmarkPrefab.gameObject.SetActive(false);

            partsAmountLabel.text = $"{completed}/{total}";
        }
    }
}
