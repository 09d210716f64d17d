/*
 * For one dialogue step, Configure sets up the speaker portrait and fills the speech panel with
 * the current line and the options. It marks as tried each option whose target step is already
 * visited. It places the bubble tail according to whether a portrait shows and which side it
 * animates from. Picked options from the speech panel are re-dispatched on this panel's own
 * signal.
 */
using System.Collections.Generic;
using UnityEngine;
using Alsanor.Signals;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    /// <summary>
    /// A speech step: the speaker's portrait and the speech bubble with the step's current line and its options;
    /// options whose step was already visited are shown as tried.
    /// </summary>
    public class CharacterAndSpeechPanel : MonoBehaviour {
        public CharacterPortraitPanel characterPortraitPanel;
        public CharacterSpeechPanel characterSpeechPanel;

        public Signal<DialogueOption> optionPicked = new Signal<DialogueOption>();

        private void Awake() {
            // Forwarding the speech panel's signal lets listeners subscribe here without reaching
            // into the child panel.
            characterSpeechPanel.optionPicked.AddListener(option => optionPicked.Dispatch(option));
        }

        public void Configure(DialogueStepConfig step, int lineIndex, string playerName, HashSet<int> visitedSteps, CharacterRig characterRig) {
            characterPortraitPanel.Configure(characterRig, step.character, step.expression, step.isVisible);

            var triedOptionIndices = new List<int>();
            // Assumes step.next runs parallel to step.options: with next = [4, 7, 9] and visited
            // {7}, option 1 is marked as tried.
            for (int i = 0; i < step.next.Count; i++) {
                if (visitedSteps.Contains(step.next[i])) {
                    triedOptionIndices.Add(i);
                }
            }

            bool hasPortrait = characterRig != null && step.isVisible;
            // Without a character rig or with a hidden speaker the tail is centred; otherwise it
            // points to the side the portrait animates in from.
            var tailPosition = !hasPortrait ? CharacterSpeechPanel.TailPosition.Center :
                characterPortraitPanel.isAnimatingFromLeft ? CharacterSpeechPanel.TailPosition.Left : CharacterSpeechPanel.TailPosition.Right;
            // A null line list or an index past the end gives an empty line instead of an
            // out-of-range error.
            string line = step.lines != null && lineIndex < step.lines.Count ? step.lines[lineIndex] : string.Empty;

            characterSpeechPanel.Configure(step.character, playerName, step.isThought, tailPosition, line, step.options, triedOptionIndices);
        }
    }
}
