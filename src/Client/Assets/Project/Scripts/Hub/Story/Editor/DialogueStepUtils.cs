/*
 * Works out which kind of dialogue step a step config is, resets a step to the fields a chosen
 * kind needs, finds the largest step id in a list and builds a short text summary of a step.
 * GetStepType is the one classifier: SetupForType and GetDescription both branch on its result. A
 * set-up discuss-all gate wins over the action string, a recognised action wins over options, and
 * a step with none of these is Speech. SetupForType clears every kind-specific field before
 * filling in the new ones, so that GetStepType reads the new kind back from them.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft
{
	public static class DialogueStepUtils
	{
		public const int INVALID_STEP_ID = -1;
		
		public static DialogueStepType GetStepType(DialogueStepConfig dialogueStep)
		{
			// The gate is checked before the action, and a gate whose isSetup is false is ignored,
			// so the step falls through to the action check.
			if (dialogueStep.discussAllGate != null && dialogueStep.discussAllGate.isSetup)
			{
				return DialogueStepType.DiscussAllGate;
			}

			// An action that matches none of these cases falls through to the options check.
			switch (dialogueStep.GetAction())
			{
				case StoryConstants.Action.FindObject:
					return DialogueStepType.FindObject;
				case StoryConstants.Action.ShowItem:
					return DialogueStepType.ShowItem;
				case StoryConstants.Action.UnlockDecoration:
					return DialogueStepType.UnlockDecoration;
				case StoryConstants.Action.SelectAvatar:
					return DialogueStepType.SelectAvatar;
				case StoryConstants.Action.SavePlayerName:
					return DialogueStepType.SavePlayerName;
				case StoryConstants.Action.Consequence:
					return DialogueStepType.Consequence;
				case StoryConstants.Action.DrawSymbol:
					return DialogueStepType.DrawSymbol;
				case StoryConstants.Action.Audio:
					return DialogueStepType.Audio;
			}

			// A step is only a Choice when it has no set-up gate and no recognised action.
			if (dialogueStep.HasOptions)
				return DialogueStepType.Choice;

			return DialogueStepType.Speech;
		}

		public static void SetupForType(DialogueStepConfig dialogueStep, DialogueStepType type)
		{
			// Returning early keeps the existing content. For example, picking Speech for a step
			// that is already Speech leaves its lines untouched.
			var currentType = GetStepType(dialogueStep);
			if (currentType == type)
				return;

			// Every field is cleared so that leftovers from the old kind cannot steer GetStepType.
			// For example, an old action string kept while switching to Speech would still
			// classify the step as that action.
			dialogueStep.lines = null;
			dialogueStep.options = null;
			dialogueStep.action = null;
			dialogueStep.showItem = null;
			dialogueStep.findObject = null;
			dialogueStep.unlockDecoration = null;
			dialogueStep.discussAllGate = null;
			dialogueStep.consequence = null;
			dialogueStep.drawSymbol = null;
			dialogueStep.audio = null;

			// Only clear condition if no longer needed
			if (type == DialogueStepType.Choice || type == DialogueStepType.DiscussAllGate)
				dialogueStep.condition = null;

			// Each case sets exactly what GetStepType reads back: the action string for action
			// kinds, isSetup = true for the gate, and for Choice a list starting with one blank
			// option.
			switch (type)
			{
				case DialogueStepType.Speech:
					dialogueStep.lines = new List<string> {};
					break;
				case DialogueStepType.Choice:
					dialogueStep.lines = new List<string> {};
					dialogueStep.options = new List<DialogueOption> {new DialogueOption()};
					break;
				case DialogueStepType.DiscussAllGate:
					dialogueStep.discussAllGate = new DiscussAllGateConfig() { isSetup = true };
					break;
				case DialogueStepType.ShowItem:
					dialogueStep.action = StoryConstants.Action.ShowItem.ToString();
					dialogueStep.showItem = new ShowItemConfig() { };
					break;
				case DialogueStepType.UnlockDecoration:
					dialogueStep.action = StoryConstants.Action.UnlockDecoration.ToString();
					dialogueStep.unlockDecoration = new UnlockDecorationConfig();
					break;
				case DialogueStepType.FindObject:
					dialogueStep.action = StoryConstants.Action.FindObject.ToString();
					dialogueStep.findObject = new FindObjectConfig() { };
					break;
				// SelectAvatar and SavePlayerName carry no config object, only the action string.
				case DialogueStepType.SelectAvatar:
					dialogueStep.action = StoryConstants.Action.SelectAvatar.ToString();
					break;
				case DialogueStepType.SavePlayerName:
					dialogueStep.action = StoryConstants.Action.SavePlayerName.ToString();
					break;
				case DialogueStepType.Consequence:
					dialogueStep.action = StoryConstants.Action.Consequence.ToString();
					dialogueStep.consequence = new ConsequenceConfig();
					break;
				case DialogueStepType.DrawSymbol:
					dialogueStep.action = StoryConstants.Action.DrawSymbol.ToString();
					dialogueStep.drawSymbol = new DrawSymbolConfig();
					break;
				case DialogueStepType.Audio:
					dialogueStep.action = StoryConstants.Action.Audio.ToString();
					dialogueStep.audio = new AudioConfig();
					break;
				// For a kind with no case here, the step keeps all its fields cleared and only an
				// error is logged.
				default:
					SBDebug.LogError("Unsupported step type: " + type);
					break;
			}
		}

		/// <summary>
		/// Returns int.MinValue for an empty list, and negative ids take part in the comparison.
		/// For example, ids 3, 7 and 5 give 7.
		/// </summary>
		public static int GetMaxId(List<DialogueStepConfig> steps)
		{
			int lastId = int.MinValue;
			for(int i = 0; i < steps.Count; i++)
			{
				if (steps[i].id > lastId)
					lastId = steps[i].id;
			}

			return lastId;
		}

		/// <summary>
		/// Builds the text from whichever fields match the step's kind. Kinds with nothing to show
		/// give an empty string.
		/// </summary>
		public static string GetDescription(DialogueStepConfig dialogueStep)
		{
			string description = string.Empty;

			switch (GetStepType(dialogueStep))
			{
				case DialogueStepType.Speech:
					if (dialogueStep.lines != null && dialogueStep.lines.Count > 0)
					{
						description += string.Join(" ", dialogueStep.lines.ToArray());
					}
					break;

				case DialogueStepType.Choice:
					if (dialogueStep.lines != null && dialogueStep.lines.Count > 0)
					{
						description += string.Join(" ", dialogueStep.lines.ToArray());
					}

					if (dialogueStep.HasOptions)
					{
						// Option texts go on a new line after the joined lines. For example, lines
						// "Hi" and "there" with options "Yes" and "No" give "Hi there\nYes OR No".
						var optionLines = dialogueStep.options.ConvertAll((o) => o.line);
						description += "\n" + string.Join(" OR ", optionLines.ToArray());
					}
					break;

				case DialogueStepType.DiscussAllGate:
					// This case and the ones below it read their config object directly, so they
					// expect it to exist, as SetupForType creates it.
					description += string.Format("DISCUSS ALL AT STEP {0}",
						dialogueStep.discussAllGate.choiceNodeId);
					break;

				case DialogueStepType.Consequence:
					description += string.Format("POPUP: {0}\nCONSEQUENCE: {1}",
						dialogueStep.consequence.popup,
						dialogueStep.consequence.id);
					break;

				case DialogueStepType.ShowItem:
					description += string.Format("ITEM: {0}\nTEXT: {1}",
						dialogueStep.showItem.item,
						dialogueStep.showItem.trivia);
					break;

				case DialogueStepType.UnlockDecoration:
					description += string.Format("DECORATION: {0}",
						dialogueStep.unlockDecoration.decoration);
					break;

				case DialogueStepType.FindObject:
					var objectIds = dialogueStep.findObject.items.ConvertAll((i) => i.item);
					description += string.Format("OBJECTS: {0}",
						string.Join(", ", objectIds.ToArray()));
					break;

				case DialogueStepType.Audio:
					var audio = dialogueStep.audio;
					// A value of "None" is treated like an empty reference. Each shown part ends
					// with a newline except the delay, which only shows when positive. For
					// example, sound "x" with delay 2 gives "SOUND: x\nDELAY: 2".
					if (!string.IsNullOrEmpty(dialogueStep.audio.soundReference) && dialogueStep.audio.soundReference != "None")
						description += string.Format("SOUND: {0}\n",
							audio.soundReference);
					if (!string.IsNullOrEmpty(dialogueStep.audio.musicReference) && dialogueStep.audio.musicReference != "None")
						description += string.Format("MUSIC: {0}\n",
							audio.musicReference);
					if (dialogueStep.audio.delay > 0)
						description += string.Format("DELAY: {0}",
							audio.delay);
					break;
				// These kinds have no summary text and leave the description empty.
				case DialogueStepType.SavePlayerName:
				case DialogueStepType.SelectAvatar:
				{
					break;
				}
			}

			return description;
		}
	}
}
