/*
 * Fills the speaker's name plate. The player speaker uses the given player name, and any other
 * speaker uses the display name from config. The plate is hidden when the name is empty or the
 * speaker is NONE. Otherwise it takes the speaker's configured color.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class CharacterSpeechNamePanel : MonoBehaviour {
        public Image nameBackground;
        public TextMeshProUGUI nameLabel;
        public CharacterDescriptionsConfig characterDescriptionsConfig;

        public void Configure(string speaker, string playerName) {
            bool isPlayer = speaker == StoryConstants.Character.Player.ToString();
            string name = isPlayer ? playerName : characterDescriptionsConfig.GetDisplayName(speaker);

            bool visible = !string.IsNullOrEmpty(name) && speaker != StoryConstants.Character.NONE.ToString();
            nameBackground.gameObject.SetActive(visible);

            // A hidden plate keeps its last text and color, since they are updated only when it is
            // visible.
            if (visible) {
                nameBackground.color = characterDescriptionsConfig.GetColor(speaker);
                nameLabel.text = name;
            }
        }
    }
}
