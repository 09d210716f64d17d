/*
 * Runs the gameplay scene's top-level UI. Startup is handed to a startup command, and the pause
 * flow can be started by the pause button or by the Android back-button signal. Pausing is a
 * coroutine with these steps: it sets the puzzle-core pause to true, shows the pause dialog, and
 * if give-up was chosen, shows a confirmation dialog. It then either dispatches giveUp or sets the
 * pause back to false. Every path except a confirmed give-up ends by unpausing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using alsanor.switchcraft.application;
using DG.Tweening;
using Alsanor.Coroutines;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles.application;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayRoot : SceneRoot
    {
        [Inject] protected CommandFactory _commandFactory;

        public Button pauseButton;
        public SpriteRenderer background;
        public Transform boardViewTransform;
        public GameplayUIRoot uiRoot;
        public CoinsPanel coinsPanel;
        public GameObject ci_debugPanel;
        public Button ci_winButton;
        public Button ci_outOfMovesButton;
            
        [Inject] protected GameplaySignals _gameplaySignals;
        [Inject] protected UserDataModel _userDataModel;

        /// <summary>
        /// Returns the startup command's coroutine, so the caller can yield on it until startup has
        /// finished.
        /// </summary>
        public Coroutine Startup(GameplayStartParameters startParameters)
        {
            return _commandFactory.Get<GameplayStartupCommand>().ExecuteAsync(startParameters);
        }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            pauseButton.AddClickListener(HandlePauseButton);

            coinsPanel.Configure(_userDataModel.progress, false);

            ci_debugPanel.gameObject.SetActive(false);

            // Removing the listener before adding it keeps a single subscription if this runs more
            // than once. Otherwise one back press could start several pause routines.
            _gameplaySignals.pauseWithAndroidBackButton.RemoveListener(HandlePauseWithAndroidBackButton);
            _gameplaySignals.pauseWithAndroidBackButton.AddListener(HandlePauseWithAndroidBackButton);
        }

        void HandlePauseButton()
        {
            StartCoroutine(PauseRoutine());
        }

        /// <summary>
        /// Yields on each modal dialog in turn, so the core stays paused while either dialog is
        /// open. On a confirmed give-up, this routine leaves the pause set and only dispatches
        /// giveUp.
        /// </summary>
        IEnumerator PauseRoutine()
        {
            _commandFactory.Get<SetPuzzleCorePauseCommand>().Execute(true);

            var pauseDialog = _commandFactory.Get<ShowModalDialogCommand<GameplayPauseDialogRoot, GameplayPauseDialogRoot.Result>>();
            yield return pauseDialog.ExecuteAsync();
            
            if (pauseDialog.UserAction == GameplayPauseDialogRoot.Result.GiveUp)
            {
                var confirmationDialog = _commandFactory.Get<ShowModalDialogCommand<GameplayGiveUpDialogRoot, GameplayGiveUpDialogRoot.Result>>();
                yield return confirmationDialog.ExecuteAsync();

                if (confirmationDialog.UserAction == GameplayGiveUpDialogRoot.Result.Yes)
                {
                    _gameplaySignals.giveUp.Dispatch();
                }
                else
                {
                    _commandFactory.Get<SetPuzzleCorePauseCommand>().Execute(false);
                }
            }
            else
            {
                _commandFactory.Get<SetPuzzleCorePauseCommand>().Execute(false);
            }
        }
        
        void HandlePauseWithAndroidBackButton()
        {
            // A back press is ignored while any block-input engine reports itself locked. The
            // pause dialog then only opens when input is not blocked.
            if (BlockInputEngine.IsAnyBlockInputEngineLocked())
                return;
            
            HandlePauseButton();
        }

        [System.Diagnostics.Conditional("CI")]
        void CI_HandleWinButton()
        {
        }

        [System.Diagnostics.Conditional("CI")]
        void CI_HandleOutOfMovesButton()
        {
        }
    }
}
