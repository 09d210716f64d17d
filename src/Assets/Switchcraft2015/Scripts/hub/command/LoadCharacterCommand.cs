/*
 * Loads the character rig prefab for a dialogue step. It does this only when the step names a
 * character, is visible, and that character differs from the model's last loaded one.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.application.Command;

namespace alsanor.switchcraft.hub.Command {
	public class LoadCharacterCommand : LoadAssetCommand<CharacterRig> {
        [Inject]
        protected QuestConversationModel _questConversationModel;

        public Coroutine ExecuteAsync(DialogueStepConfig dialogueStep) {
            if (!string.IsNullOrEmpty(dialogueStep.character) && dialogueStep.isVisible && dialogueStep.character != _questConversationModel.lastLoadedCharacter) {
                // The folder and the file share the character's name, so character "Foo" gives
                // "Story/Characters/Foo/Foo" with the ".prefab" extension.
                string assetPath = string.Format("Story/Characters/{0}/{1}", dialogueStep.character, dialogueStep.character);
                return ExecuteAsync(assetPath, ".prefab");
            }
            // A null result means nothing was started; callers must handle it instead of expecting
            // a coroutine.
            return null;
        }
    }
}
