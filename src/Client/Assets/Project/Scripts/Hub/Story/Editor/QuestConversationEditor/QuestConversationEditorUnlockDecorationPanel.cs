/*
 * Editor panel that lists the decoration ids from the decoration config in a dropdown, preselects
 * the step's current decoration and writes the chosen id back into the step. It applies only to
 * steps whose action is UnlockDecoration.
 */
using System.Linq;
using TMPro;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class QuestConversationEditorUnlockDecorationPanel : BaseQuestConversationEditorPanel
	{
		public TMP_Dropdown decorationDropdown;
		public DecorationsConfig decorationsConfig;

		protected override void ConfigureInternal(DialogueStepConfig step)
		{
			var decorationIds = decorationsConfig.entries.ConvertAll((e) => e.decorationId);
			decorationDropdown.options = decorationIds.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
			// An empty decoration selects the first entry. A decoration id missing from the config
			// gives IndexOf -1.
			decorationDropdown.value = string.IsNullOrEmpty(step.unlockDecoration.decoration) ? 0 : decorationIds.IndexOf(step.unlockDecoration.decoration);
		}

		protected override void ApplyChangesInternal(ref DialogueStepConfig step)
		{
			// The option text is the decoration id itself, because the options were built from the
			// ids in the same order.
			step.unlockDecoration.decoration = decorationDropdown.options[decorationDropdown.value].text;
		}

		protected override bool IsApplicable(DialogueStepConfig step)
		{
			return step.GetAction() == StoryConstants.Action.UnlockDecoration;
		}
	}
}
