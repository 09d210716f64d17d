/*
 * Shows one line of dialogue in a speech bubble, and optionally the player's reply choices.
 * Configure is the single entry point: it restarts the pop-in animation, shows one name panel,
 * sets the tail, reveals the text over time, and then either builds option buttons or shows the
 * tap-to-continue prompt. Option panels are cloned from a prefab and kept in a list so the next
 * call can destroy them. A picked option is passed on through optionPicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using DG.Tweening;
using alsanor.switchcraft.application;
using Alsanor.Signals;

namespace alsanor.switchcraft.hub {

    public class CharacterSpeechPanel : MonoBehaviour {

        [Header("Tails")]
        public GameObject tailLeft;
        public GameObject tailRight;

        [Header("Name")]
        public CharacterSpeechNamePanel namePanelLeft;
        public CharacterSpeechNamePanel namePanelRight;
        public CharacterSpeechNamePanel namePanelCenter;
        
        [Header("Speech and options")]
        public TextMeshProUGUI speechLabel;
        public RectTransform optionsContainer;
        public ConversationOptionPanel optionPanelPrefab;
        public CharacterSpeechPanelTapToContinue tapToContinue;

        [Header("Animation")]
        public LayoutGroup layoutGroup;
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Dispatches the DialogueOption of whichever generated option panel had its button
        /// pressed.
        /// </summary>
        public Signal<DialogueOption> optionPicked = new Signal<DialogueOption>();

        public enum TailPosition {
            Center,
            Left,
            Right
        }

        private const string THOUGHT_TAG = "<thought>";
        private const string SCREAM_TAG = "<scream>";
        /// <summary>
        /// Replaced in the text with playerName before display; it is public so other code can use
        /// the same marker.
        /// </summary>
        public const string PLAYER_TAG = "%PLAYER_NAME%";

        /// <summary>
        /// Holds the option panels built by the last call that had options, so they can be
        /// destroyed before new ones are built.
        /// </summary>
        private readonly List<ConversationOptionPanel> _optionPanels = new List<ConversationOptionPanel>();


        public void Configure(string speaker, string playerName, bool isThought, TailPosition tailPosition, string text,
                              List<DialogueOption> options = null, List<int> triedOptionIndices = null) {
            // Short lines reveal faster: text of 14 characters gets 0.15 s instead of 0.3 s.
            // Options and the tap prompt are timed from this value.
            float revealTime = .3f;
            if (text.Length < 15) {
                revealTime /= 2f;
            }
            AnimatePanelItself();
            ConfigureColorAndName(speaker, playerName, tailPosition);
            ConfigureTail(tailPosition);
            ConfigureText(text, playerName, isThought, revealTime);
            ConfigureOptions(options, revealTime, triedOptionIndices);
            ConfigureTapToContinue(options, revealTime);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        private void ConfigureTapToContinue(List<DialogueOption> options, float revealTime) {
            if (tapToContinue != null) {
                tapToContinue.Hide();
                // The prompt appears only when there are no options, shortly after the text has
                // finished revealing.
                if (options == null || options.Count == 0) {
                    tapToContinue.Show(revealTime + .1f);
                }
            }
        }

        private void AnimatePanelItself() {
            // Restarts from invisible and 70% scale, so each new line pops in again over 0.2 s.
            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, .2f).SetEase(Ease.OutCubic);
            canvasGroup.transform.localScale = Vector3.one * .7f;
            canvasGroup.transform.DOScale(1f, .2f);
        }

        private void ConfigureColorAndName(string speaker, string playerName, TailPosition tailPosition) {
            // All three panels are hidden first. The one shown is chosen by the enum's numeric
            // value used as an index into this list.
            List<CharacterSpeechNamePanel> panels = new List<CharacterSpeechNamePanel> { namePanelCenter, namePanelRight, namePanelLeft };
            panels.ForEach((p) => { p.gameObject.SetActive(false); });
            CharacterSpeechNamePanel nameToUsePanel = panels[(int)tailPosition];
            nameToUsePanel.gameObject.SetActive(true);
            nameToUsePanel.Configure(speaker, playerName);
        }  


        private void ConfigureTail(TailPosition tailPosition) {
            if (tailLeft != null) {
                tailLeft.SetActive(tailPosition == TailPosition.Left);
            }
            if (tailRight != null) {
                tailRight.SetActive(tailPosition == TailPosition.Right);
            }
        }

        private void ConfigureText(string text, string playerName, bool isThought, float revealTime) {
            // A scream is recognised only when the tag starts the text. Thought comes from the
            // flag, not the tag, and italic takes priority over bold.
            bool isScream = text.StartsWith(SCREAM_TAG);
            speechLabel.fontStyle = isThought ? FontStyles.Italic : isScream ? FontStyles.Bold : FontStyles.Normal;
            text = text.Replace(THOUGHT_TAG, string.Empty);
            text = text.Replace(SCREAM_TAG, string.Empty);
            text = text.Replace(PLAYER_TAG, playerName);
            speechLabel.text = text;
            // Starts with nothing visible and tweens the visible count up to the full length after
            // tag replacement.
            speechLabel.maxVisibleCharacters = 0;
            speechLabel.DOMaxVisibleCharacters(text.Length, revealTime).SetEase(Ease.Linear);
        }

        private void ConfigureOptions(List<DialogueOption> options, float revealTime, List<int> triedOptionIndices) {
            if (optionsContainer == null) {
                return;
            }
            bool optionsVisible = options != null && options.Count > 0;
            // With no options the container is hidden, but earlier panels are not destroyed until
            // options are shown again.
            optionsContainer.gameObject.SetActive(optionsVisible);
            if (optionsVisible) {
                _optionPanels.ForEach((panel) => Destroy(panel.gameObject));
                _optionPanels.Clear();
                // The prefab is switched on so its clones start active, then switched back off
                // once every clone is made.
                optionPanelPrefab.gameObject.SetActive(true);
                for (int i = 0; i < options.Count; i++) {
                    ConversationOptionPanel optionPanel = Instantiate(optionPanelPrefab);
                    // Each option appears 0.2 s after the one before it: with revealTime 0.3, the
                    // third option (i = 2) appears at 0.7 s.
                    optionPanel.Configure(options[i], revealTime + i * .2f);
                    optionPanel.transform.SetParent(optionsContainer, false);
                    optionPanel.optionButtonPressed.AddListener((panel) => { optionPicked.Dispatch(panel.Option); });

                    // Options already tried stay visible but their buttons are disabled.
                    if (triedOptionIndices != null && triedOptionIndices.Contains(i)) {
                        optionPanel.button.interactable = false;
                    }

                    _optionPanels.Add(optionPanel);
                }
                optionPanelPrefab.gameObject.SetActive(false);
            }
        }
    }
}
