/*
 * Strips fields from a chapter's dialogue steps that do not fit each step's kind, so the config
 * keeps only relevant data. Process walks every quest's conversation, sanitizes each step in order
 * and then runs the conversation accessor's Cleanup. ProcessStep first clears fields by branch
 * (gate, action or plain dialogue), then nulls every type-specific payload that does not match the
 * computed step type.
 */
using alsanor.spiritbubbles;
using alsanor.switchcraft.gameplay;
using alsanor.switchcraft.hub;

namespace alsanor.switchcraft.application
{
	/// <summary>
	/// Cleares data that should not be part of a chapter based on the step type.
	/// This makes config files much easier to read for the story writer!
	/// </summary>
	public static class ChapterConfigSanitizer
	{

		/// <summary>
		/// Mutates the chapter in place; nothing is copied or returned.
		/// </summary>
		public static void Process(ChapterConfig chapter)
		{
			foreach (QuestConfig quest in chapter.quests)
			{
                for (int i = 0; i < quest.conversation.dialogueSteps.Count; i++)
                {
                    DialogueStepConfig step = quest.conversation.dialogueSteps[i];
					ProcessStep(step);
				}
				// Cleanup runs only after every step of this conversation has been sanitized, so
				// it sees the cleared steps.
				ConversationConfigAccessor accessor = new ConversationConfigAccessor(quest.conversation);
				accessor.Cleanup();
			}
		}

		public static void ProcessStep(DialogueStepConfig step)
		{
			if (step.IsGate)
			{
                RemoveAction(step);
                RemoveCharacters(step);
                RemoveLinesAndOptions(step);
			}
			else if (step.IsAction)
			{
				RemoveGate(step);
                RemoveCharacters(step);
				RemoveLinesAndOptions(step);
			}
			else
			{
				RemoveGate(step);
				RemoveAction(step);
				// Plain dialogue keeps its options list only when HasOptions is true; otherwise
				// the list is set to null.
				if(!step.HasOptions)
				{
					step.options = null;
				}
			}

			// The step type is computed after the branch clearing above, and each payload below
			// survives only when it matches that type. For example, a FindObject step keeps
			// findObject but loses showItem, unlockDecoration, discussAllGate, consequence,
			// drawSymbol and audio.
			DialogueStepType stepType = DialogueStepUtils.GetStepType(step);
			if (stepType != DialogueStepType.ShowItem)
			{
				step.showItem = null;
			}
			if (stepType != DialogueStepType.FindObject)
			{
				step.findObject = null;
			}
			if (stepType != DialogueStepType.UnlockDecoration)
			{
				step.unlockDecoration = null;
			}
			if (stepType != DialogueStepType.DiscussAllGate)
			{
				step.discussAllGate = null;
			}
			if (stepType != DialogueStepType.Consequence)
			{
				step.consequence = null;
			}
            if (stepType != DialogueStepType.DrawSymbol)
            {
                step.drawSymbol = null;
            }
            if (stepType != DialogueStepType.Audio)
            {
                step.audio = null;
            }
        }

        private static void RemoveGate(DialogueStepConfig step)
		{
			step.discussAllGate = null;
		}

        private static void RemoveAction(DialogueStepConfig step)
		{
			step.action = null;
		}

        private static void RemoveCharacters(DialogueStepConfig step)
		{
			step.character = null;
			step.expression = null;
		}
        
        private static void RemoveLinesAndOptions(DialogueStepConfig step)
        {
            step.lines = null;
            step.options = null;
        }
	}
	
}
