/*
 * Shows or hides a checkmark object to mark a single quest part as completed or not.
 */
using UnityEngine;


namespace alsanor.switchcraft.hub
{
    public class JournalQuestPartsCheckmark : MonoBehaviour
    {
        public GameObject checkmark;

        public JournalQuestPartsCheckmark()
        {
            
        }
        
        public void Configure(bool isCompleted)
        {
            checkmark.SetActive(isCompleted);
        }
    }
}
