/*
 * Reacts to gameplay events from the puzzle flow and to gameplay signals while the controller
 * exists. OnPostConstruct injects the PuzzleCore fields, subscribes the handlers and pushes the
 * controller as back-button handler; OnDeconstruct undoes each of these. The handlers turn events
 * into tracking commands, audio calls or coroutines on the injected runner. Those coroutines show
 * modal dialogs: the out-of-moves choice, the booster shop while the puzzle is paused, and the
 * start-level dialog after a loss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.application.Command;
using alsanor.switchcraft.hub;
using Random = UnityEngine.Random;


namespace alsanor.switchcraft.gameplay
{
    public class GameplayController : BaseController, IBackButtonHandler
    {
        [Inject] protected ICoroutineRunner _coroutineRunner;
        [Inject] protected CommandFactory _commandFactory;
        [Inject] protected GameplaySignals _gameplaySignals;
        [Inject] protected RoundModel _roundModel;
        [Inject] protected IAudioService _audioService;

        [PuzzleCore.Inject] protected GameplayPuzzleCoreFlow _gameplayPuzzleCoreFlow;
        [PuzzleCore.Inject] protected Events _puzzleCoreEvents;


        protected override void OnPostConstruct()
        {
            // Fills the PuzzleCore.Inject fields; it must run before the AddListener calls, which
            // read _gameplayPuzzleCoreFlow.
            PuzzleCore.Injector.Inject(this);

            _gameplayPuzzleCoreFlow.moveMade.AddListener(HandleMoveMade);
            _gameplayPuzzleCoreFlow.levelOutOfMoves.AddListener(HandleLevelOutOfMoves);
            _gameplayPuzzleCoreFlow.levelLost.AddListener(HandleLevelLost);
            _gameplayPuzzleCoreFlow.levelWon.AddListener(HandleLevelWon);
            _gameplayPuzzleCoreFlow.buyBooster.AddListener(HandleBuyBooster);
            _gameplayPuzzleCoreFlow.muteSound.AddListener(HandleMuteSound);
            _gameplayPuzzleCoreFlow.unmuteAllSounds.AddListener(HandleUnmuteAllSounds);
            _gameplayPuzzleCoreFlow.boosterUsed.AddListener(HandleBoosterUsed);

            _gameplaySignals.giveUp.AddListener(HandleGiveUp);

            BackButtonHandler.PushBackButtonHandler(this);
        }


        /// <summary>
        /// Removes exactly the listeners added in OnPostConstruct and pops the handler pushed
        /// there, so a torn-down controller stops receiving these events.
        /// </summary>
        protected override void OnDeconstruct()
        {
            _gameplayPuzzleCoreFlow.moveMade.RemoveListener(HandleMoveMade);
            _gameplayPuzzleCoreFlow.levelOutOfMoves.RemoveListener(HandleLevelOutOfMoves);
            _gameplayPuzzleCoreFlow.levelLost.RemoveListener(HandleLevelLost);
            _gameplayPuzzleCoreFlow.levelWon.RemoveListener(HandleLevelWon);
            _gameplayPuzzleCoreFlow.buyBooster.RemoveListener(HandleBuyBooster);
            _gameplayPuzzleCoreFlow.muteSound.RemoveListener(HandleMuteSound);
            _gameplayPuzzleCoreFlow.unmuteAllSounds.RemoveListener(HandleUnmuteAllSounds);
            _gameplayPuzzleCoreFlow.boosterUsed.RemoveListener(HandleBoosterUsed);

            _gameplaySignals.giveUp.RemoveListener(HandleGiveUp);

            BackButtonHandler.PopBackButtonHandler(this);
        }


        #region Event Handling

        /// <summary>
        /// Each move is tracked first and then measured for performance.
        /// </summary>
        private void HandleMoveMade()
        {
            _commandFactory.Get<TrackMoveMadeCommand>().Execute();
            _commandFactory.Get<MeasureGameplayPerformanceCommand>().Execute();
        }

        private void HandleMuteSound(string soundId, int muteAfter)
        {
            _audioService.MuteSound(soundId, muteAfter);
        }

        private void HandleUnmuteAllSounds()
        {
            _audioService.UnMuteAllSounds();
        }

        private void HandleLevelOutOfMoves()
        {
            _coroutineRunner.StartRoutine(LevelOutOfMovesRoutine());
        }

        /// <summary>
        /// Waits for the player's choice; the dialog's result decides whether the level is lost or
        /// continues with more moves.
        /// </summary>
        private IEnumerator LevelOutOfMovesRoutine()
        {

            var outOfMovesDialog = _commandFactory.Get<ShowModalDialogCommand<GameplayOutOfMovesDialogRoot, GameplayOutOfMovesDialogRoot.Result>>();
            yield return outOfMovesDialog.ExecuteAsync();

            switch (outOfMovesDialog.UserAction)
            {
                case GameplayOutOfMovesDialogRoot.Result.GiveUp:
                    _puzzleCoreEvents.LevelLost();// --> results in HandleLevelLost()
                    break;
                case GameplayOutOfMovesDialogRoot.Result.BuyExtraMoves:
                    // give them another piece of cake
                    _roundModel.extraMovesBought += 5;
                    _puzzleCoreEvents.BuyExtraMoves();
                    break;
                default:
                    // Any result other than the two handled ones throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HandleBoosterUsed(Booster booster)
        {
            // Counted once per use, whichever booster is passed.
            _roundModel.boostTileDestroyUsed++;
            _commandFactory.Get<TrackInGameBoosterCommand>().Execute("use"); // PuzzleCore does not differentiate between pregame and ingame boosters
        }

        private void HandleBuyBooster(Booster booster)
        {
            _coroutineRunner.StartRoutine(HandleBuyBoosterRoutine(booster));
        }

        private IEnumerator HandleBuyBoosterRoutine(Booster booster)
        {
            // The puzzle stays paused while the shop dialog is open and resumes once the dialog
            // completes.
            _commandFactory.Get<SetPuzzleCorePauseCommand>().Execute(true);

            yield return _commandFactory.Get<ShowModalDialogCommand<BoosterShopRoot>>().ExecuteAsync(root =>
            {
                root.Configure(booster);
                return null;
            });

            _commandFactory.Get<SetPuzzleCorePauseCommand>().Execute(false);
        }

        private void HandleLevelLost()
        {
            _coroutineRunner.StartRoutine(LevelLostRoutine());
        }

        private IEnumerator LevelLostRoutine()
        {
            _commandFactory.Get<ResolveLifeAtRiskCommand>().Execute(false, false); // we need to resolve any risk players might have had from a previous level restart
            _commandFactory.Get<TrackEndOfRoundCommand>().Execute(EndOfRoundReason.Lost);

            // Opens the start-level dialog for the same level, passing true.
            yield return _commandFactory.Get<ShowModalDialogCommand<HubStartLevelDialogRoot>>().ExecuteAsync(root =>
            {
                root.Configure(_roundModel.level, true);
                return null;
            });
        }

        private void HandleLevelWon()
        {
            // Not yielded; the level-won command runs on its own.
            _commandFactory.Get<LevelWonCommand>().ExecuteAsync();
        }

        private void HandleGiveUp()
        {
            // The round is tracked as Cancelled before the same LevelLost event that the
            // out-of-moves give-up raises.
            _commandFactory.Get<TrackEndOfRoundCommand>().Execute(EndOfRoundReason.Cancelled);
            _puzzleCoreEvents.LevelLost();
        }

        #endregion


        #region IBackButtonHandler implementation

        public void OnBackButton()
        {
            // A back press dispatches the pause signal.
            _gameplaySignals.pauseWithAndroidBackButton.Dispatch();
        }

        #endregion
    }
}
