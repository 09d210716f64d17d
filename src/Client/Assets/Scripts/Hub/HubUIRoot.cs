/*
 * Drives the hub screen: it wires buttons and panels to handlers that open modal dialogs or run
 * commands from the injected command factory. Each updateHub signal refreshes every element from
 * user progress, the chapter list, the level list and general config. The start-level and journal
 * flows run as coroutines that wait for their dialog to close and then branch on its result.
 * OnPostConstruct subscribes to the three signals, and HandleDestroy removes those same handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Plugins;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.city;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public class HubUIRoot : SceneRoot
	{
		public Camera uiCamera;
		
		[Header("Top")]
		public LivesPanel livesPanel;
		public CoinsPanel coinsPanel;
        public StoryProgressCurrencyPanel storyProgressCurrencyPanel;
		
		[Header("Buttons")]
		public HubStartLevelButton startLevelButton;
		public HubStartChapterButton startChapterButton;
		public Button endOfContentFeedbackButton;
		public HubJournalButton journalButton;
		public Button settingsButton;
		public Button betaInfoButton;
		public Button feedbackButton;
		
		[Header("CI")]
		public Button ci_debugOptionsButton;
		
		[Inject]
		protected ApplicationSignals _applicationSignals;
		
		[Inject]
		protected UserDataModel _userDataModel;
		
		[Inject]
		protected CommandFactory _commandFactory;

		[Inject]
		protected ChapterModel _chapterModel;
		
		[Inject]
		protected HubSignals _hubSignals;
		
		[Inject]
		protected LevelModel _levelModel;

		[Inject]
		protected IConfigService _configService;

		[Inject]
		protected ITrackingService _trackingService;

		[Inject]
		protected IVideoAdsService _videoAdsService;

		public override void OnPostConstruct()
		{
			base.OnPostConstruct();
			// The camera depth comes from a helper given this root, and Unity uses depth to order
			// rendering between cameras.
			uiCamera.depth = UICameraDepthHelper.GetDepth(this);
			
			startLevelButton.button.AddClickListener(HandleStartLevelButton);
			startChapterButton.button.AddClickListener(HandleStartChapterButton);
			endOfContentFeedbackButton.AddClickListener(HandleEndOfContentFeedbackButton);
			journalButton.button.AddClickListener(HandleJournalButton);
			settingsButton.AddClickListener(HandleSettingsButton);
			betaInfoButton.AddClickListener(HandleBetaInfoButton);
			feedbackButton.AddClickListener(HandleFeedbackButton);
			livesPanel.button.AddClickListener(HandleLivesPanelButton);
			coinsPanel.button.AddClickListener(HandleCoinsPanelButton);
			// This debug dialog button is only made visible in the CI environment, by
			// HandleUpdateUI.
			ci_debugOptionsButton.AddClickListener(() => _commandFactory.Get<ShowModalDialogCommand<DebugOptionsRoot>>().ExecuteAsync());
			
			_hubSignals.updateHub.AddListener(HandleUpdateUI);
			_hubSignals.autoUpdateCoins.AddListener(HandleAutoUpdateCoins);
			_videoAdsService.VideoAdsStatusUpdatedSignal.AddListener(HandleVideoAdsStatusUpdated);
		}

		protected override void HandleDestroy()
		{
			_hubSignals.updateHub.RemoveListener(HandleUpdateUI);
			_hubSignals.autoUpdateCoins.RemoveListener(HandleAutoUpdateCoins);
			_videoAdsService.VideoAdsStatusUpdatedSignal.RemoveListener(HandleVideoAdsStatusUpdated);
		}

		private void HandleVideoAdsStatusUpdated(VideoAdsService.State state)
		{
			// The badge is skipped until the journal is unlocked, because the journal button stays
			// hidden until then.
			if (_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.JOURNAL))
			{
				bool hasVideoAdReady = _commandFactory.Get<CanWatchJournalVideoAdsCommand>().Execute();
				journalButton.ConfigureVideoAdBadge(hasVideoAdReady);
			}
		}
		
		/// <summary>
		/// Order matters here: UpdateFeedbackButtons and UpdateBetaInfoButton may show buttons that
		/// the journal update then hides again while the journal is locked.
		/// </summary>
		private void HandleUpdateUI()
		{
			UpdateStartLevelButton();
			UpdateStartChapterButton();
			UpdateFeedbackButtons();
			UpdateBetaInfoButton();
			UpdateJournalButtonAndProgressCurrencyPanel(true);

			coinsPanel.Configure(_userDataModel.progress, true);
			// The lives panel gets the current lives and the configured maximum from
			// GeneralConfig.
			livesPanel.Configure(_userDataModel.progress.lives, _configService.GetConfig<GeneralConfig>().livesMax);

			ci_debugOptionsButton.gameObject.SetActive(SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.CI);
		}

		private void HandleAutoUpdateCoins(bool isAutoUpdating)
		{
            coinsPanel.SetAutoUpdate(isAutoUpdating);
		}
		
		private void UpdateStartLevelButton()
		{
			int currentLevel = _userDataModel.progress.storyProgress.GetCurrentLevel();
			ChapterListElementConfig chapter = _chapterModel.chapterList.GetChapter(_userDataModel.progress.storyProgress.currentChapter);
			int numLevels = _levelModel.levels.Count;
			// Short-circuiting means IsLevelHardCommand only runs for a level inside the level
			// list; with 50 levels and current level 51, isHard is false and the command is not
			// called.
			bool isHard = currentLevel <= numLevels && _commandFactory.Get<IsLevelHardCommand>().Execute(currentLevel);
			// The button is enabled only if the level exists and belongs to the current chapter;
			// with lastLevel 20 and current level 21, it is disabled.
			bool isEnabled = currentLevel <= chapter.lastLevel && currentLevel <= numLevels;
			// The attention cue stays until the first press, because the start-level routine
			// unlocks START_LEVEL_PRESSED.
			bool drawAttention = !_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.START_LEVEL_PRESSED);
			
			startLevelButton.Configure(currentLevel, isHard, isEnabled, drawAttention);
		}
		
		private void UpdateStartChapterButton()
		{
			StoryProgress progress = _userDataModel.progress.storyProgress;
			ChapterProgress chapterProgress = progress.GetChapterProgress(progress.currentChapter);
			// Example: with 3 chapters and currentChapter 2, the button can show, labelled "Start
			// chapter 3!"; with currentChapter 3 it is hidden. It also needs every quest of the
			// current chapter completed.
			bool hasNextChapter = _chapterModel.chapterList.chapters.Count > progress.currentChapter;
			startChapterButton.gameObject.SetActive(chapterProgress.didCompleteAllQuests && hasNextChapter);
			startChapterButton.chapterLabel.text = $"Start chapter {progress.currentChapter + 1}!";
		}
		
		private void UpdateFeedbackButtons()
		{
			// Exactly one of the two feedback buttons is active after this call.
			bool isAtTheEndOfContent = _commandFactory.Get<IsAtTheEndOfContentCommand>().Execute();
			endOfContentFeedbackButton.gameObject.SetActive(isAtTheEndOfContent);
			feedbackButton.gameObject.SetActive(!isAtTheEndOfContent);
		}

		private void UpdateJournalButtonAndProgressCurrencyPanel(bool animated)
		{
			
			// While the journal is locked, the settings, beta info and feedback buttons are hidden
			// too, which overrides what earlier update calls set.
			if (!_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.JOURNAL))
			{
				storyProgressCurrencyPanel.gameObject.SetActive(false);
				journalButton.gameObject.SetActive(false);
				settingsButton.gameObject.SetActive(false);
				betaInfoButton.gameObject.SetActive(false);
				feedbackButton.gameObject.SetActive(false);
				return;
			}

			storyProgressCurrencyPanel.gameObject.SetActive(true);
			storyProgressCurrencyPanel.Configure(_userDataModel.progress.storyProgress);

			settingsButton.gameObject.SetActive(true);
			
			List<QuestConfig> quests = _commandFactory.Get<GetNextQuestsCommand>().Execute();
			bool hasNextQuests = quests.Count > 0;
			// A quest counts as new if any of the next quests is reported new by story progress.
			bool hasNewQuest = quests.Find(quest => _userDataModel.progress.storyProgress.IsQuestNew(quest.id)) != null;
			bool hasVideoAdReady = _commandFactory.Get<CanWatchJournalVideoAdsCommand>().Execute();
			// A quest is beatable when its price is at most the currency held; currency 5 and
			// price 5 is beatable.
			bool hasBeatableQuest = quests.Find(quest => quest.price <= _userDataModel.progress.storyProgress.currency) != null;
			bool isFirstTime = !_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.JOURNAL_PRESSED);
			// The seen flags in this status decide whether the new and beatable badges animate; a
			// badge already seen does not animate again.
			GetAndUpdateBadgeStatusCommand.BadgeStatus status = _commandFactory.Get<GetAndUpdateBadgeStatusCommand>().Execute();

			journalButton.gameObject.SetActive(true);
			// animateIn is false until the journal has been pressed once (JOURNAL_PRESSED
			// unlocked).
			journalButton.Configure(new HubJournalButton.Data()
				{
					hasNextQuests = hasNextQuests,
					hasNewQuest = hasNewQuest,
					hasBeatableQuest = hasBeatableQuest,
					hasVideoAdReady = hasVideoAdReady,
					animateNew = !status.seenNew,
					animateBeatable = !status.seenBeatable,
					animateIn = !isFirstTime
				}
			);
		}
		
		private void UpdateBetaInfoButton()
		{
			bool shouldBeVisible = !_userDataModel.progress.featuresUnlocked.Contains(UnlockableFeatures.BETA_INFO_CHECKED);
			betaInfoButton.gameObject.SetActive(shouldBeVisible);
		}
		
		private void HandleStartLevelButton()
		{
			// The handler only starts the routine, so callers such as JournalRoutine do not wait
			// for it to finish.
			StartCoroutine(HandleStartLevelButtonRoutine());
		}

		private IEnumerator HandleStartLevelButtonRoutine()
		{
			// The press is recorded first, so the next hub update drops the start-level attention
			// cue.
			_commandFactory.Get<UnlockFeatureCommand>().Execute(UnlockableFeatures.START_LEVEL_PRESSED);
			int currentLevel = _commandFactory.Get<GetCurrentLevelCappedCommand>().Execute();
			
			// A funnel step is tracked only for levels that have an entry in LEVEL_TAP_PLAY.
			if (FunnelConstants.LEVEL_TAP_PLAY.ContainsKey(currentLevel))
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.LEVEL_TAP_PLAY[currentLevel]);
			}
			
			// With at least one life, the level dialog opens directly. Otherwise the routine waits
			// for the lives shop and continues only on a Refill result; any other result ends the
			// flow.
			if (_userDataModel.progress.lives.amount > 0)
			{
				ShowStartLevelDialog(currentLevel);
			}
			else
			{
				ShowModalDialogCommand<LivesShopRoot, LivesShopRoot.Result> showLivesShop = _commandFactory.Get<ShowModalDialogCommand<LivesShopRoot, LivesShopRoot.Result>>();
				yield return showLivesShop.ExecuteAsync();
				if (showLivesShop.UserAction == LivesShopRoot.Result.Refill)
				{
					ShowStartLevelDialog(currentLevel);
				}
			}
		}

		private void ShowStartLevelDialog(int level)
		{
			// The setup callback passes the level and false to the dialog root and returns null.
			_commandFactory.Get<ShowModalDialogCommand<HubStartLevelDialogRoot>>().ExecuteAsync((root) =>
			{
				root.Configure(level, false);
				return null;
			}); 
		}
		
		private void HandleStartChapterButton()
		{
			_commandFactory.Get<StartNextChapterCommand>().Execute();
		}
		
		private void HandleEndOfContentFeedbackButton()
		{
			_commandFactory.Get<ShowModalDialogCommand<EndOfContentDialogRoot>>().ExecuteAsync();
		}
		
		private void HandleJournalButton()
		{
			List<QuestConfig> quests = _commandFactory.Get<GetNextQuestsCommand>().Execute();
			// Find returns the first quest in list order that the current currency can pay for;
			// funnel tracking happens only if that quest id is mapped.
			QuestConfig firstBeatableQuest = quests.Find(quest => quest.price <= _userDataModel.progress.storyProgress.currency);
			if (firstBeatableQuest != null && FunnelConstants.JOURNAL_OPEN_QUEST.ContainsKey(firstBeatableQuest.id))
			{
				_commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.JOURNAL_OPEN_QUEST[firstBeatableQuest.id]);
			}
			
			// This is marked before the journal opens, so later journal refreshes set animateIn.
			_commandFactory.Get<UnlockFeatureCommand>().Execute(UnlockableFeatures.JOURNAL_PRESSED);
			StartCoroutine(JournalRoutine());
		}
		
		private IEnumerator JournalRoutine()
		{
			ShowModalDialogCommand<JournalRoot, JournalRoot.Result> showJournal = _commandFactory.Get<ShowModalDialogCommand<JournalRoot, JournalRoot.Result>>();
			yield return showJournal.ExecuteAsync();
			// Only one branch runs, in priority order: start the chosen quest, else start a level,
			// else reward a successful video ad.
			if (showJournal.UserAction.questToStart != null)
			{
				yield return _commandFactory.Get<StartQuestCommand>().ExecuteAsync(showJournal.UserAction.questToStart);
			}
			else if (showJournal.UserAction.isGoingToStartLevel)
			{
				// This starts a separate coroutine, so the journal refresh below runs at once
				// instead of waiting for the level flow.
				HandleStartLevelButton();
			}
			else if (showJournal.UserAction.didWatchVideoAdSuccessfully)
			{
				yield return _commandFactory.Get<RewardWatchingJournalVideoAdCommand>().ExecuteAsync();
			}
			
			// The journal button and currency panel are refreshed after the dialog closes,
			// whichever branch ran.
			UpdateJournalButtonAndProgressCurrencyPanel(false);
		}
		
		private void HandleSettingsButton()
		{
			_commandFactory.Get<ShowModalDialogCommand<HubSettingsRoot>>().ExecuteAsync();
		}
		
		private void HandleBetaInfoButton()
		{
			// The tracking event is sent before the beta info dialog opens.
			_trackingService.TrackGenericEvent("beta_popup_hub");
			_commandFactory.Get<ShowModalDialogCommand<BetaInfoRoot>>().ExecuteAsync();
		}
		
		private void HandleFeedbackButton()
		{
			_commandFactory.Get<ShowModalDialogCommand<FeedbackDialogRoot>>().ExecuteAsync();
		}
		
		private void HandleLivesPanelButton()
		{
			// This dialog's result is ignored here, unlike in the start-level routine.
			_commandFactory.Get<ShowModalDialogCommand<LivesShopRoot, LivesShopRoot.Result>>().ExecuteAsync();
		}

		private void HandleCoinsPanelButton()
		{
			_commandFactory.Get<ShowModalDialogCommand<CoinShopRoot>>().ExecuteAsync((root) =>
			{
				root.Configure(false);
				return null;
			});
		}
	}
}
