/*
 * Shows one Speech or Choice dialogue step in the conversation editor and writes the user's edits
 * back into it. ConfigureInternal fills the character and expression dropdowns, the visibility and
 * thought toggles, the lines field and the option fields from the step, and hooks listeners that
 * keep the dependent widgets in step. ApplyChangesInternal reads the same widgets back into the
 * step. The thought toggle is shown and kept only for the Player character while visible.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.switchcraft.application;
using DialogueOption = alsanor.switchcraft.application.DialogueOption;

namespace alsanor.switchcraft.hub
{
	public class QuestConversationEditorSpeechPanel : BaseQuestConversationEditorPanel
	{
		public TMP_Dropdown characterDropdown;
		public TMP_Dropdown expressionDropdown;
		public Toggle isVisibleToggle;
		public Toggle isThoughtToggle;
		public InputField linesInputField;
		public List<InputField> optionsInputFields;

		/// <summary>
		/// A blank line between lines: for example, lines "Hi" and "Bye" show as "Hi\n\nBye", while
		/// a single newline stays inside one line.
		/// </summary>
		private const string LINES_SEPARATOR = "\n\n";

		protected override void ConfigureInternal(DialogueStepConfig step)
		{
			var characterNames = EnumUtils.GetValues<StoryConstants.Character>().ConvertAll((enm) => enm.ToString());
			characterDropdown.options = characterNames.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
			// Options are built from the enum values in order, so an option index matches the
			// character's position in that list.
			characterDropdown.value = string.IsNullOrEmpty(step.character) ? 0 : characterNames.IndexOf(step.character);

			characterDropdown.onValueChanged.AddListener((val) =>
			{
				// Casts the option index straight to the enum, which relies on the dropdown order
				// matching the enum's values.
				var expressionNames = StoryConstants.EXPRESSIONS[(StoryConstants.Character)val];
				expressionDropdown.options = expressionNames.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
				// A new character has its own expression list, so the old selection index no
				// longer applies.
				expressionDropdown.value = 0;
				bool isPlayer = characterDropdown.options[val].text == StoryConstants.Character.Player.ToString();
				isThoughtToggle.gameObject.SetActive(isPlayer && isVisibleToggle.isOn);
			});

			StoryConstants.Character character;
			EnumUtils.TryParseEnum<StoryConstants.Character>(step.character, out character);
			var stepExpressionNames = StoryConstants.EXPRESSIONS[character];
			expressionDropdown.options = stepExpressionNames.Select(c => new TMP_Dropdown.OptionData { text = c }).ToList();
			expressionDropdown.value = string.IsNullOrEmpty(step.expression) ? 0 : stepExpressionNames.IndexOf(step.expression);
			// Expressions are only editable for a visible character.
			expressionDropdown.gameObject.SetActive(step.isVisible);

			isVisibleToggle.isOn = step.isVisible;
			isVisibleToggle.onValueChanged.AddListener((val) =>
			{
				expressionDropdown.gameObject.SetActive(val);
				bool isPlayer = characterDropdown.options[characterDropdown.value].text == StoryConstants.Character.Player.ToString();
				isThoughtToggle.gameObject.SetActive(isPlayer && val);
			});

			isThoughtToggle.isOn = step.isThought;
			isThoughtToggle.gameObject.SetActive(CanBeThought(step));

			linesInputField.text = string.Join(LINES_SEPARATOR, step.lines.ToArray());
			// Hides every option field first, then shows one field per option in the step, so a
			// speech step without options shows none.
			optionsInputFields.ForEach(f => f.gameObject.SetActive(false));
			for(int i = 0; step.HasOptions && i < step.options.Count; i++)
			{
				optionsInputFields[i].gameObject.SetActive(true);
				optionsInputFields[i].text = step.options[i].line;
			}
		}

		protected override void ApplyChangesInternal(ref DialogueStepConfig step)
		{
			step.character = characterDropdown.options[characterDropdown.value].text;
			step.expression = expressionDropdown.options[expressionDropdown.value].text;

			if (step.expression == "neutral")
				step.expression = string.Empty;

			// Removing empty entries drops extra separators, so "Hi\n\n\n\nBye" still gives just
			// "Hi" and "Bye".
			step.lines = new List<string>( linesInputField.text.Split(new string[]{LINES_SEPARATOR}, System.StringSplitOptions.RemoveEmptyEntries) );

			step.isVisible = isVisibleToggle.isOn;
			if (!step.isVisible)
			{
				// If the character is not visible in a step, no specific expression can be played
				// so let's reset it
				step.expression = string.Empty;
			}

			// Only rewrites the text of the step's existing options; the number of options is not
			// changed here.
			for(int i = 0; step.HasOptions && i < step.options.Count; i++)
			{
				step.options[i].line = optionsInputFields[i].text;
			}

			// Runs last because CanBeThought reads the character and visibility just written
			// above.
			step.isThought = false;
			if (CanBeThought(step))
				step.isThought = isThoughtToggle.isOn;
		}

		protected override bool IsApplicable(DialogueStepConfig step)
		{
			var type = DialogueStepUtils.GetStepType(step);
			return (type == DialogueStepType.Speech || type == DialogueStepType.Choice);
		}

		private static bool CanBeThought(DialogueStepConfig step)
		{
			return step.character == StoryConstants.Character.Player.ToString() && step.isVisible;
		}
	}
}
