/*
 * Holds the CI quit, restart and edit buttons and a step label for the quest conversation.
 * CI_Update enables both edit buttons and shows the step id, and calls to it compile only when CI
 * is defined.
 */
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class QuestConversationTransportControls : MonoBehaviour
	{
		public Button quitButton;
		public Button restartButton;
		public Button editStepButton;
		public Button editQuestButton;
		public TextMeshProUGUI stepInfoLabel;

		[Conditional("CI")]
		public void CI_Update(DialogueStepConfig step)
		{
			editStepButton.interactable = true;
			editQuestButton.interactable = true;
			stepInfoLabel.text = $"Step id: {step.id}";
		}
	}
}
