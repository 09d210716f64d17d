/*
 * Shows a modal, multi-step tutorial. Configure stores the tutorial data and its sprites, then
 * starts a display coroutine. That coroutine sets the title and page dots, waits
 * AFTER_BOARD_DELAY, shows step 0 and fades the step content in. Each step rebinds the continue
 * button to advance by one step. The last step shows only the close button, which tracks a funnel
 * event when the level has one and then dismisses. Opening and closing slide the whole canvas
 * horizontally while fading it.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayTutorialRoot : AnimatedModalSceneRoot
    {
        public const float AFTER_BOARD_DELAY = 0.5f;

        public Button continueButton;
        public Button closeButton;
        public TMP_Text title;
        public PaginationDots dots;
        public CanvasGroup stepGroup;
        public Image image;
        public TMP_Text text;

        [Inject] protected CommandFactory _commandFactory;
        [Inject] protected RoundModel _roundModel;

        GameplayTutorial _gameplayTutorial;
        private List<Sprite> _images;

        /// <summary>
        /// Set only by the close handler; the display coroutine keeps yielding until it becomes
        /// true.
        /// </summary>
        bool _dismissed;
        const float POSITION_OFFSET = 1000f;
        const float TRANSITION_TIME = 0.5f;
        const float DISPLAY_TIME = 3f;
        const float FADE_TIME = 0.2f;

        public override bool RequiresDarkBackground
        {
            get { return false; }
        }

        protected override void HandleAwake()
        {
            base.HandleAwake();
            // Starts invisible so the open sequence can fade it in from 0.
            canvasGroup.alpha = 0;
        }

        protected override bool HandleBackButton()
        {
            // Disabled back button for tutorial. One should read them!
            return false;
        }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();
            
            // Step content and both buttons stay hidden until the first step is configured after
            // the delay, so nothing can be tapped early.
            stepGroup.alpha = 0;
            closeButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(false);

            closeButton.AddClickListener(HandleCloseButton);
        }

        public void Configure(GameplayTutorial gameplayTutorial, List<Sprite> images)
        {
            SBDebug.AddBreadcrumb($"Showing tutorial: {gameplayTutorial.titleText}");
            _gameplayTutorial = gameplayTutorial;
            _images = images;

            StartCoroutine(DisplayCoroutine());
        }

        IEnumerator DisplayCoroutine()
        {
            // Configure assigns the tutorial before it starts this coroutine, so this loop
            // normally exits on its first check.
            while (_gameplayTutorial == null)
            {
                yield return null;
            }

            title.text = _gameplayTutorial.titleText;

            // Page dots appear only for more than one step. For example, three steps give three
            // dots, while a single step hides the dots.
            if (_gameplayTutorial.tutorialSteps.Length > 1)
            {
                dots.gameObject.SetActive(true);
                dots.EnsureNumberOfDots(_gameplayTutorial.tutorialSteps.Length);    
            }
            else
            {
                dots.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(AFTER_BOARD_DELAY);

            ConfigureTutorialStep(0);
            stepGroup.DOFade(1f, FADE_TIME);

            while (_dismissed == false)
            {
                yield return null;
            }
        }

        void ConfigureTutorialStep(int index)
        {
            dots.SetActiveIndex(index);

            var step = _gameplayTutorial.tutorialSteps[index];
            
            // Matches a sprite by name against the file name of imagePath, without folder or
            // extension: "Tutorials/swap.png" looks for a sprite named "swap". With no match, Find
            // returns null and the image's sprite is set to null.
            image.sprite = _images.Find(img => img.name == Path.GetFileNameWithoutExtension(step.imagePath));

            // use the text of the previous tutorial step

            if (step.usePreviousText && index > 0)
            {
                // The index guard means step 0 always uses its own text. Only one step back is
                // read, so if the previous step also reuses text, its own tutorialText is shown
                // anyway.
                text.text = _gameplayTutorial.tutorialSteps[index - 1].tutorialText;
            }
            else
            {
                text.text = step.tutorialText;
            }

            // With 3 steps, index 1 gives 2 < 3, so continue is shown; index 2 gives 3 < 3, which
            // is false, so only close is shown.
            var hasContinue = index + 1 < _gameplayTutorial.tutorialSteps.Length;

            if (hasContinue)
            {
                // Clearing first keeps exactly one listener bound to the current index. Listeners
                // from earlier steps would otherwise pile up and each advance from a stale index.
                continueButton.onClick.RemoveAllListeners();
                continueButton.AddClickListener(() =>
                {
                    // A funnel event is tracked on each continue tap, but only for levels listed
                    // in LEVEL_TAP_TUTORIAL.
                    if(FunnelConstants.LEVEL_TAP_TUTORIAL.ContainsKey(_roundModel.level))
                        _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.LEVEL_TAP_TUTORIAL[_roundModel.level]);
                    ConfigureTutorialStep(index + 1);
                });
            }
            
            closeButton.gameObject.SetActive(!hasContinue);
            continueButton.gameObject.SetActive(hasContinue);
        }

        void HandleCloseButton()
        {
            if(FunnelConstants.LEVEL_FINISH_TUTORIAL.ContainsKey(_roundModel.level))
                _commandFactory.Get<TrackFunnelCommand>().Execute((FunnelConstants.LEVEL_FINISH_TUTORIAL[_roundModel.level]));
            // The flag is set after Dismiss; the display coroutine sees it on its next frame and
            // ends.
            Dismiss();
            _dismissed = true;
        }

        protected override Sequence CreateOpenSequence()
        {
            Sequence sequence = DOTween.Sequence()
                .SetRecyclable(true).SetAutoKill(true).SetUpdate(true);
            sequence.Insert(0, canvasGroup.DOFade(1, TRANSITION_TIME));
            // From() runs the move from +POSITION_OFFSET back to the current local X, so the
            // dialog slides in from the right. SetUpdate(true) makes the tween ignore
            // Time.timeScale.
            sequence.Insert(0, canvasGroup.transform.DOLocalMoveX(POSITION_OFFSET, TRANSITION_TIME).From().SetEase(Ease.InOutQuint));
            return sequence;
        }

        protected override Sequence CreateCloseSequence()
        {
            Sequence sequence = DOTween.Sequence()
                .SetRecyclable(true).SetAutoKill(true).SetUpdate(true);
            sequence.Insert(0, canvasGroup.DOFade(0, TRANSITION_TIME));
            // Closing moves to -POSITION_OFFSET, so the dialog leaves to the left, opposite the
            // side it entered from.
            sequence.Insert(0, canvasGroup.transform.DOLocalMoveX(-POSITION_OFFSET, TRANSITION_TIME).SetEase(Ease.InOutQuint));
            return sequence;
        }
    }
}
