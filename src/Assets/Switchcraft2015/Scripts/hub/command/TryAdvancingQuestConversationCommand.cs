/*
 * Moves the shared conversation model to the next line to show and returns true, or returns false
 * once an end step is reached. On the first call it picks the starting step, which is the override
 * when it is not -1 and otherwise the first step. After that it shows the current step's next
 * line, or follows next[nextIndex] to another step. Steps whose conditions fail are passed through
 * along branch 0. A gate step sends play back to its choice node until every option of that node
 * has been visited. Conditions check stored consequences together with the ones gained in this
 * conversation.
 */
using System;
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {

    public class TryAdvancingQuestConversationCommand : BaseCommand {
        [Inject]
        protected QuestConversationModel _conversation;

        [Inject]
        protected UserDataModel _userDataModel;

        public bool Execute(int nextIndex) {
            if (!_conversation.IsInitialized) {
                DialogueStepConfig startingStep = _conversation.firstStepOverride != -1 ? 
                    _conversation.configAccessor.GetStep(_conversation.firstStepOverride) : 
                    _conversation.configAccessor.GetFirstStep();
                _conversation.currentStepId = startingStep.id;
                _conversation.currentLineIndex = 0;
                _conversation.visitedSteps.Add(startingStep.id);
                if (AreStepConditionsMet(startingStep)) {
                    return true;
                }
                // A starting step that fails its conditions is left through its first branch, not
                // through the caller's choice.
                nextIndex = 0;
            }

            while (true) {
                DialogueStepConfig currentStep = _conversation.GetCurrentStep();
                if (currentStep.IsEnd) {
                    return false;
                }

                // A step shows its lines in order only while its conditions hold. With 3 lines the
                // index goes 0 to 1 to 2, and the next call leaves the step. A failing step is
                // left at once.
                if (AreStepConditionsMet(currentStep) && currentStep.lines != null && _conversation.currentLineIndex < currentStep.lines.Count - 1) {
                    _conversation.currentLineIndex++;
                    return true;
                }
                _conversation.currentLineIndex = 0;

                // nextIndex picks the branch, such as the chosen option. Linear steps use 0.
                _conversation.currentStepId = currentStep.next[nextIndex];
                DialogueStepConfig nextStep = _conversation.GetCurrentStep();
                _conversation.visitedSteps.Add(nextStep.id);
                if (nextStep.IsGate) {
                    DialogueStepConfig choiceNode = _conversation.configAccessor.GetStep(nextStep.discussAllGate.choiceNodeId);
                    bool visitedAllChoices = true;
                    foreach (int nextNodeId in choiceNode.next) {
                        if (!_conversation.visitedSteps.Contains(nextNodeId)) {
                            visitedAllChoices = false;
                            break;
                        }
                    }
                    if (!visitedAllChoices) {
                        _conversation.currentStepId = choiceNode.id;
                        return true;
                    }
                }
                else {
                    if (AreStepConditionsMet(nextStep)) {
                        return true;
                    }
                    // The new step failed its conditions, so the loop continues and leaves it
                    // through branch 0.
                    nextIndex = 0;
                }
            }
        }

        private bool AreStepConditionsMet(DialogueStepConfig step) {
            if (!string.IsNullOrEmpty(step.condition)) {
                // Commas, semicolons and spaces all separate conditions, so "a, ^b" becomes "a"
                // and "^b", and both must hold.
                string[] conditions = step.condition.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                return AreConditionsMet(conditions);
            }
            return true;
        }

        private bool AreConditionsMet(IEnumerable<string> conditions) {
            foreach (string condition in conditions) {
                if (!IsConditionMet(condition)) {
                    return false;
                }
            }
            return true;
        }

        private bool IsConditionMet(string condition) {
            // Consequences gained in this conversation are not yet stored, so they are merged in
            // here to count straight away.
            List<string> allConsequences = new List<string>(_userDataModel.progress.storyProgress.consequences);
            if (_conversation.currentDialogueConsequences.Count > 0) {
                allConsequences.AddRange(_conversation.currentDialogueConsequences);
            }
            // A leading "^" negates the condition: "^met" fails if "met" is known, and "met" fails
            // if it is not. Every caret in the string is stripped before the lookup.
            if (condition.StartsWith("^") && allConsequences.Contains(condition.Replace("^", string.Empty)) ||
                !condition.StartsWith("^") && !allConsequences.Contains(condition)) {
                return false;
            }
            return true;
        }
    }
}
