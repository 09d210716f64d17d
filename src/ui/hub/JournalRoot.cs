/*
 * Runs the journal modal, which lists the next quests with their affordability and part progress
 * and shows the chapter title, story currency and chapter progress. It may also offer a rewarded
 * video ad. OnPostConstruct builds all of this once, in a fixed order, from the injected user
 * data, chapter model and commands. Each way out calls Dismiss with a Result that has one field
 * set: closed, a quest the player can afford, going to play more levels, or a finished video ad.
 * The four Create*Sequence methods supply the DOTween animations for opening, closing, suspending
 * and resuming.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;


namespace alsanor.switchcraft.hub
{
    public class JournalRoot : AnimatedModalSceneRoot<JournalRoot.Result>
    {
        [Inject] protected CommandFactory _commandFactory;
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected ChapterModel _chapterModel;
        [Inject] protected ITrackingService _trackingService;
        [Inject] protected IVideoAdsService _videoAdsService;
        [Inject] protected IConfigService _configService;

        /// <summary>
        /// This is the outcome passed to Dismiss. Each exit path sets just one field and leaves the
        /// others at their default values.
        /// </summary>
        public struct Result
        {
            public bool isClosed;
            public bool isGoingToStartLevel;
            public QuestConfig questToStart;
            public bool didWatchVideoAdSuccessfully;
        }

        public TextMeshProUGUI titleLabel;
        public TextMeshProUGUI subtitleLabel;

        public JournalQuestPanel questPanelPrefab;
        public JournalQuestVideoAdPanel videoAdPanel;
        public RectTransform questsContainer;

        public Button closeButton;
        
        public StoryProgressCurrencyPanel storyProgressCurrencyPanel;
        public ChapterProgressBar chapterProgressBar;

        [Header("Animation")]
        public CanvasGroup backgroundCanvasGroup;
        public CanvasGroup foregroundCanvasGroup;
        
        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            closeButton.AddClickListener(HandleCloseButton);

            ConfigureTitle();
            ShowNextQuests();
            // This must stay after ShowNextQuests, so the panels read IsQuestNew before any listed
            // quest is marked seen and the data is saved.
            MarkQuestsAsNotNew();
            ConfigureStoryCurrencyPanel();
            ConfigureProgressBar();
            ConfigureVideoAdsPanel();
        }

        private void HandleCloseButton()
        {
            Dismiss(new Result() { isClosed = true } );
        }

        /// <summary>
        /// A back press closes the journal with the same Result as the close button, and returning
        /// true reports the press as handled.
        /// </summary>
        protected override bool HandleBackButton()
        {
            HandleCloseButton();
            return true;
        }

        /// <summary>
        /// Builds the title from the stored current chapter number, so chapter 3 gives "Chapter 3".
        /// The same number is used to look up the chapter's subtitle.
        /// </summary>
        private void ConfigureTitle()
        {
            int currentChapterNumber = _userDataModel.progress.storyProgress.currentChapter;
            titleLabel.text = $"Chapter {currentChapterNumber}";
            
            string chapterTitle = _chapterModel.chapterList.GetChapter(currentChapterNumber).title;
            subtitleLabel.text = chapterTitle;
        }

        private void ShowNextQuests()
        {
            // Creates one panel per quest from GetNextQuestsCommand. isBeatable holds when the
            // story currency is at least the price: currency 5 with price 5 is beatable, but with
            // price 6 it is not.
            var nextQuests = _commandFactory.Get<GetNextQuestsCommand>().Execute();
            
            foreach (var quest in nextQuests)
            {
                var questPanel = Object.Instantiate(questPanelPrefab);
                bool isNew = _userDataModel.progress.storyProgress.IsQuestNew(quest.id);
                bool isBeatable = _userDataModel.progress.storyProgress.currency >= quest.price;
                var partsCompletion = _commandFactory.Get<CalculateQuestPartsCompletionCommand>().Execute(quest);
                var data = new JournalQuestPanel.Data()
                {
                    questConfig = quest,
                    isNew = isNew,
                    isBeatable = isBeatable,
                    partsCompleted = partsCompletion.completed,
                    partsTotal = partsCompletion.total,
                };
                questPanel.Configure(data);
                questPanel.transform.SetParent(questsContainer, false);

                // Each panel's button passes back its own panel, so the handler reads that quest's
                // config.
                questPanel.doQuestButtonPressed.AddListener(HandleQuestButtonPressed);
            }
            
            // The template panel is hidden only after the loop, so the clones made from it stay
            // active while the template itself never shows as a quest.
            questPanelPrefab.gameObject.SetActive(false);
        }

        private void HandleQuestButtonPressed(JournalQuestPanel questPanel)
        {
            // Currency is checked again at press time rather than reusing isBeatable. With enough,
            // the journal closes with this quest to start; otherwise the play-more-levels dialog
            // opens.
            bool haveEnoughCurrency = _userDataModel.progress.storyProgress.currency >= questPanel.QuestConfig.price;
            if (haveEnoughCurrency)
            {
                Dismiss(new Result()
                {
                    questToStart = questPanel.QuestConfig
                });
            }
            else
            {
                // Play more levels?
                StartCoroutine(PlayMoreLevelsRoutine());
            }
        }
        
        /// <summary>
        /// Tracks the dialog being shown and waits for it to close. Only a PlayMoreLevels answer
        /// tracks the choice and dismisses with isGoingToStartLevel; any other answer leaves the
        /// journal open.
        /// </summary>
        private IEnumerator PlayMoreLevelsRoutine()
        {
            _trackingService.TrackGenericEvent("show_play_more");
            
            var playMoreLevels = _commandFactory.Get<ShowModalDialogCommand<JournalPlayMoreLevelsRoot, JournalPlayMoreLevelsRoot.Result>>();
            yield return playMoreLevels.ExecuteAsync();
            if (playMoreLevels.UserAction == JournalPlayMoreLevelsRoot.Result.PlayMoreLevels)
            {
                _trackingService.TrackGenericEvent("press_play_more");
                Dismiss(new Result()
                {
                    isGoingToStartLevel = true
                });
            }
        }

        private void MarkQuestsAsNotNew()
        {
            // Fetches the quest list again with the same command, marks every listed quest as
            // seen, and saves user data once after the loop.
            var nextQuests = _commandFactory.Get<GetNextQuestsCommand>().Execute();

            foreach (var quest in nextQuests)
            {
                var questProgress = _userDataModel.progress.storyProgress.GetQuestProgress(quest.id);
                questProgress.wasSeen = true;
            }

            _commandFactory.Get<SaveUserDataCommand>().Execute();
        }

        private void ConfigureStoryCurrencyPanel()
        {
            storyProgressCurrencyPanel.Configure(_userDataModel.progress.storyProgress);
            // Starts the panel at zero scale and, after a 0.3 s delay, grows it to 1.1 over 0.1 s.
            // It stays at 1.1, not 1.
            storyProgressCurrencyPanel.transform.localScale = Vector3.zero;
            storyProgressCurrencyPanel.transform.DOScale(1.1f * Vector3.one, 0.1f).SetDelay(0.3f);
        }

        private void ConfigureProgressBar()
        {
            chapterProgressBar.Configure(CalculateChapterProgerss());
        }
        
        /// <summary>
        /// Returns the share of the current chapter's quests that are completed, so 3 of 4 gives
        /// 0.75. An empty list gives 0f/0f, which is NaN.
        /// </summary>
        private float CalculateChapterProgerss()
        {
            var quests = _chapterModel.currentChapterConfig.quests;

            int numberOfCompletedQuests = 0;
            foreach (var quest in quests)
            {
                if (_userDataModel.progress.storyProgress.IsQuestComleted(quest.id))
                {
                    numberOfCompletedQuests++;
                }
            }
            
            return (float)numberOfCompletedQuests / (float) quests.Count;
        }

        private void ConfigureVideoAdsPanel()
        {
            // When CanWatchJournalVideoAdsCommand returns false, the panel is hidden and gets
            // neither a service nor a listener, so WatchVideoAdRoutine cannot be started from it.
            bool canWatchVideoAds = _commandFactory.Get<CanWatchJournalVideoAdsCommand>().Execute();

            videoAdPanel.transform.SetAsLastSibling();
            videoAdPanel.gameObject.SetActive(canWatchVideoAds);
            
            if (canWatchVideoAds)
            {
                videoAdPanel.Configure(_videoAdsService);
                
                videoAdPanel.watchVideoPressed.AddListener(() =>
                {
                    StartCoroutine(WatchVideoAdRoutine());
                });
            }
        }

        private IEnumerator WatchVideoAdRoutine()
        {
            // Input stays locked by this token while the ad plays. It is unlocked before the
            // result is checked, so the journal responds again whether or not the ad finished.
            var blockInputToken = _blockInputEngine.LockInput("Journal Video Ad");
            var showVideo = _commandFactory.Get<ShowVideoAdCommand>();
            // The reward amount passed along comes from the journal entry of VideoAdsConfig.
            yield return showVideo.ExecuteAsync("journal", _configService.GetConfig<VideoAdsConfig>().journal.rewardAmount);
            _blockInputEngine.UnlockInput(blockInputToken);
            
            // Only an ad watched to the end dismisses with didWatchVideoAdSuccessfully. Any other
            // result leaves the journal open, where the panel's polling re-enables its button
            // while offers are available.
            if (showVideo.Result == ShowVideoAdCommand.ShowResult.End)
            {
                Dismiss(new Result()
                {
                    didWatchVideoAdSuccessfully = true
                });
            }
        }
        
        
        /// <summary>
        /// Every sequence here is recyclable, auto-killed and uses independent update, so it runs
        /// regardless of Time.timeScale. Opening uses From(), animating both groups from alpha 0
        /// and local Y 500 back to their current values, with an OutBack overshoot.
        /// </summary>
        protected override Sequence CreateOpenSequence()
        {
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill()
                .SetUpdate(true)
                .Insert(0, backgroundCanvasGroup.DOFade(0, 0.3f).From())
                .Insert(0, foregroundCanvasGroup.DOFade(0, 0.3f).From())
                .Insert(0, foregroundCanvasGroup.transform.DOLocalMoveY(500, 0.3f).From().SetEase(Ease.OutBack));
        }

        /// <summary>
        /// Reverses the opening: over 0.3 s both groups fade to 0 and the foreground moves to local
        /// Y 500, pulling back first because of InBack.
        /// </summary>
        protected override Sequence CreateCloseSequence()
        {
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill()
                .SetUpdate(true)
                .Insert(0, backgroundCanvasGroup.DOFade(0, 0.3f))
                .Insert(0, foregroundCanvasGroup.DOFade(0, 0.3f))
                .Insert(0, foregroundCanvasGroup.transform.DOLocalMoveY(500, 0.3f).SetEase(Ease.InBack));
        }

        /// <summary>
        /// Over 0.2 s, fades both groups out and moves the foreground to local Y -500. Input is
        /// switched off at time 0, so clicks cannot reach the modal during or after the fade.
        /// </summary>
        protected override Sequence CreateSuspendSequence()
        {
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill()
                .SetUpdate(true)
                .Insert(0, backgroundCanvasGroup.DOFade(0, 0.2f))
                .Insert(0, foregroundCanvasGroup.DOFade(0, 0.2f))
                .Insert(0, foregroundCanvasGroup.transform.DOLocalMoveY(-500, 0.2f))
                .InsertCallback(0, () =>
                {
                    canvasGroup.interactable = false;
                    canvasGroup.blocksRaycasts = false;
                });
        }

        /// <summary>
        /// Waits 0.2 s, then over 0.1 s fades both groups back to 1 and returns the foreground to
        /// local Y 0. Input is restored at 0.3 s, when those tweens end.
        /// </summary>
        protected override Sequence CreateResumeSequence()
        {
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill()
                .SetUpdate(true)
                .Insert(.2f, backgroundCanvasGroup.DOFade(1, 0.1f))
                .Insert(.2f, foregroundCanvasGroup.DOFade(1, 0.1f))
                .Insert(.2f, foregroundCanvasGroup.transform.DOLocalMoveY(0f, 0.1f))
                .InsertCallback(.3f, () =>
                {
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                });
        }
    }
}
