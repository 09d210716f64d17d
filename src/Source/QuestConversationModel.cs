/*
 * Holds the state of the running quest conversation: an accessor over the loaded config, the
 * current step id and line index, visited steps, collected consequences and decorations, and the
 * last loaded character. Setup must run before GetCurrentStep, which reads through configAccessor.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class QuestConversationModel : IInjectable {
        public ConversationConfigAccessor configAccessor;
        /// <summary>
        /// -1 marks no current step; IsInitialized is true only once it holds another value.
        /// </summary>
        public int currentStepId = -1;
        public int firstStepOverride = -1;
        public int currentLineIndex = 0;
        public HashSet<int> visitedSteps = new HashSet<int>();
        public List<string> currentDialogueConsequences = new List<string>();
        public List<string> currentDialogueDecorations = new List<string>();
        public string lastLoadedCharacter;
        public CharacterRig lastLoadedCharacterRig;

        public bool IsInitialized {
            get { return currentStepId != -1; }
        }
        
        public void Setup(ConversationConfig conversationConfig) {
            // Reset comes first so nothing from a previous conversation carries into the new one.
            Reset();
            configAccessor = new ConversationConfigAccessor(conversationConfig);
        }

        public void Reset() {
            configAccessor = null;
            currentStepId = -1;
            firstStepOverride = -1;
            currentLineIndex = 0;
            visitedSteps = new HashSet<int>();
            currentDialogueConsequences = new List<string>();
            currentDialogueDecorations = new List<string>();
            lastLoadedCharacter = null;
            lastLoadedCharacterRig = null;
        }

        public DialogueStepConfig GetCurrentStep() {
            return configAccessor.GetStep(currentStepId);
        }
    }
}
