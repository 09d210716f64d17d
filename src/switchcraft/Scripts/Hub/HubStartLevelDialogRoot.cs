/*
 * Builds and runs the pre-level dialog in the hub: Configure fills labels, objectives, hard-level
 * and retry indicators and one button per pre-game booster for a given level, then stores the
 * level and retry flag that the button handlers later read. Start runs a coroutine that tries to
 * spend a life and then loads or reloads gameplay. Close and back either dismiss the dialog or, in
 * retry mode, leave gameplay for the hub. Booster taps either open the booster shop or toggle the
 * booster's selection.
 */
using System;
using System.Collections;
using PuzzleCore;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using alsanor.switchcraft.gameplay;
using Random = UnityEngine.Random;

namespace alsanor.switchcraft.hub
{
    public class HubStartLevelDialogRoot : AnimatedModalSceneRoot
    {
        public TextMeshProUGUI levelLabel;
        public TextMeshProUGUI classNameLabel;
        public GameObject retryIndicator;
        public GameObject hardLebelIndicator;
        public GameObject hardLevelIndicator2;

        public Button startButton;
        public TextMeshProUGUI startButtonLabel;

        public Button closeButton;

        public LevelObjectivesPanel objectives;
        
        public RectTransform boosterButtonsContainer;
        public PreGameBoosterButton boosterButtonPrefab;

        [Inject]
        protected CommandFactory _commandFactory;

        [Inject]
        protected ApplicationSignals _applicationSignals;

        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected ICoroutineRunner _coroutineRunner;

        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected IAudioService _audioService;
        
        private int _level;
        private bool _isRetry;

        public HubStartLevelDialogRoot() : base() { }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            startButton.AddClickListener(() => _coroutineRunner.StartRoutine(HandleStartLevelButtonRoutine()));
            closeButton.AddClickListener(HandleCloseButton);
        }

        protected override bool HandleBackButton()
        {
            HandleCloseButton();
            return true;
        }

        /// <summary>
        /// In retry mode, closing leaves gameplay for the hub instead of only dismissing the
        /// dialog.
        /// </summary>
        protected void HandleCloseButton()
        {
            if (_isRetry)
            {
                _commandFactory.Get<GameplayLeaveToHubCommand>().Execute();
            }
            else
            {
                Dismiss();
            }
        }

        /// <summary>
        /// The level and retry flag are stored only after the UI is set up, and they drive the
        /// start and close handlers.
        /// </summary>
        public void Configure(int level, bool isRetry)
        {
            SBDebug.AddBreadcrumb($"Configure start level dialog for level {level}");
            
            ShowLevel(level);
            ShowObjectives(level);
            CustomizeForCurrentClass(level);
            CustomizeForHardLevel(level);
            SetupPreGameBoosters(level);
            CustomizeForRetry(isRetry);

            _level = level;
            _isRetry = isRetry;
        }

        private void ShowLevel(int level)
        {
            levelLabel.text = $"Level {level}";
        }
        
        private void ShowObjectives(int level)
        {
            objectives.Configure(_commandFactory.Get<GetLevelObjectivesCommand>().Execute(level));
        }

        public void CustomizeForCurrentClass(int level)
        {
            string className = _commandFactory.Get<GetClassNameCommand>().Execute(level);
            classNameLabel.text = $"{className} Class";
        }
        
        private void CustomizeForHardLevel(int level)
        {
            bool isHardLevel = _commandFactory.Get<IsLevelHardCommand>().Execute(level);
            hardLebelIndicator.gameObject.SetActive(isHardLevel);
            hardLevelIndicator2.gameObject.SetActive(isHardLevel);
        }
        
        private void SetupPreGameBoosters(int level)
        {
            var boostersConfig = _configService.GetConfig<BoostersConfig>();
            IOrderedEnumerable<BoostersConfig.BoostersConfigItem> sortedBoosters = boostersConfig.boosters.Values.OrderBy(b => b.index);

            Level puzzleCoreLevel = _commandFactory.Get<GetPuzzleCoreLevelCommand>().Execute(level);
            
            // The template is switched on while it is cloned so every instance starts active, then
            // switched off again at the end so only the clones show.
            boosterButtonPrefab.gameObject.SetActive(true);
            
            // Boosters are handled in ascending config index order, so buttons appear in that
            // order; boosters not marked pre-game are skipped.
            foreach (BoostersConfig.BoostersConfigItem boosterConfigItem in sortedBoosters)
            {
                
                if (!boosterConfigItem.isPreGame)
                {
                    continue;
                }
                    
                Booster booster = _userDataModel.progress.GetBooster(boosterConfigItem);
                bool isDisabled = puzzleCoreLevel.preGameBoosters.disabled.Contains(boosterConfigItem.type);
                
                // Clears the booster's selected flag so a booster disabled for this level is not
                // left selected.
                if (isDisabled)
                {
                    booster.selected = false;
                }
                    
                bool isFirstTimeUnlocked = booster.unlocked && !_userDataModel.progress.featuresUnlocked.Contains(booster.type);
                    
                // The lock message takes priority over the disabled one: with tutorialAtLevel 10,
                // level 5 gives "Unlocks at level 10"; level 12 gives "Unavailable in this level"
                // if disabled, otherwise an empty string.
                string unavailabilityMessage = level < boosterConfigItem.tutorialAtLevel
                    ? $"Unlocks at level {boosterConfigItem.tutorialAtLevel}"
                    : isDisabled ? $"Unavailable in this level" : string.Empty;
                    
                var boosterButton = Instantiate(boosterButtonPrefab, boosterButtonsContainer);
                
                boosterButton.Configure(new PreGameBoosterButton.Data
                {
                    booster = booster,
                    isDisabled = isDisabled,
                    isFirstTimeUnlocked = isFirstTimeUnlocked,
                    unavailabilityMessage = unavailabilityMessage,
                    blockInputEngine = _blockInputEngine
                });

                boosterButton.tapPreGameBooster.AddListener(HandleTapPreGameBooster);

                // The unlock command runs after the button has received the first-time flag, so
                // this dialog still shows the first-time state.
                if (isFirstTimeUnlocked)
                {
                    _commandFactory.Get<UnlockFeatureCommand>().Execute(booster.type);
                }
            }
            
            boosterButtonPrefab.gameObject.SetActive(false);
            
        }

        private void CustomizeForRetry(bool isRetry)
        {
            retryIndicator.SetActive(isRetry);
            startButtonLabel.text = isRetry ? $"Retry" : $"Play";
        }
        
        private IEnumerator HandleStartLevelButtonRoutine()
        {
            var trySpendingLife = _commandFactory.Get<TrySpendingLifeCommand>();
            // Waits until the life-spending attempt has finished before checking its outcome.
            yield return trySpendingLife.ExecuteAsync(this);

            if (trySpendingLife.WasSuccessful)
            {
                // The funnel start event is tracked only on a first attempt, and only for levels
                // that have an entry in the table.
                if (!_isRetry && FunnelConstants.LEVEL_TAP_START.ContainsKey(_level))
                {
                    _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.LEVEL_TAP_START[_level]);
                }

                // A retry reloads gameplay, while a first attempt loads it.
                var signal = _isRetry ? _applicationSignals.reloadGameplay : _applicationSignals.loadGameplay;
                signal.Dispatch(new GameplayStartParameters {level = _level});
            }
            else if (_isRetry && !trySpendingLife.DidGetMoreLives)
            {
                _commandFactory.Get<GameplayLeaveToHubCommand>().Execute();
            }
        }

        private void HandleTapPreGameBooster(Booster booster)
        {
            // With none of this booster left, the tap opens the booster shop for it instead of
            // toggling the selection.
            if (booster.amount == 0)
            {
                _audioService.Play("button_default");

                _commandFactory.Get<ShowModalDialogCommand<BoosterShopRoot>>()
                    .ExecuteAsync(root => { root.Configure(booster); return null; });
            }
            else
            {
                // The sound follows the state before the toggle: deselecting plays "exit" and
                // selecting plays "confirm".
                _audioService.Play(booster.selected ? "exit" : "confirm");

                booster.selected = !booster.selected;
            }
        }
    }
}
