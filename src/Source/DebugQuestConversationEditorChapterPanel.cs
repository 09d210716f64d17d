/*
 * View holder for one chapter row: label, use-modified toggle, and export, import and delete
 * buttons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
    public class DebugQuestConversationEditorChapterPanel : MonoBehaviour {
        public TextMeshProUGUI chapterLabel;
        public Toggle useModifiedToggle;
        public Button exportButton, importButton, deleteModificationsButton;
    }
}
