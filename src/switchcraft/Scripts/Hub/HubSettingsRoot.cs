using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles.application;
using DG.Tweening;
using TMPro;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class HubSettingsRoot : AnimatedModalSceneRoot
    {
        public Button closeButton;
        public Button emptySpaceButton;
        
        public Toggle soundsToggle;
        public Toggle musicToggle;
        public Toggle batteryFriendlyModeToggle;
        
        public BuildInfoPanel buildInfoPanel;
        public EnterPlayerNameInputPanel playerNameInputPanel;
        public Button betaInfoButton;
        public Button copyrightAttributionButton;
        
        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected CommandFactory _commandFactory;

        [Inject]
        protected IAudioService _audioService;
        
        [Inject]
        protected ITrackingService _trackingService;
        
        [Inject]
        protected IUserSettingsService _userSettingsService;
        
        [Inject]
        protected IFrameRateService _frameRateService;
        
        public HubSettingsRoot() : base() { }

        public override void OnPostConstruct()
        {
            closeButton.AddClickListener(HandleCloseButton);
            
            emptySpaceButton.AddClickListener(HandleEmptySpaceButton);

            // The sound and music toggles are inverted: isOn means muted, so each handler passes
            // !val to ToggleSound or ToggleMusic.
            soundsToggle.isOn = !_audioService.IsSoundOn;
            soundsToggle.AddClickListener(val => _audioService.ToggleSound(!val));

            musicToggle.isOn = !_audioService.IsMusicOn;
            musicToggle.AddClickListener(val => _audioService.ToggleMusic(!val));
            
            // The battery mode handler applies the frame rate change first and then stores the
            // setting.
            batteryFriendlyModeToggle.isOn = _userSettingsService.IsInBatteryFriendlyMode;
            batteryFriendlyModeToggle.AddClickListener(val =>
            {
                _frameRateService.SetBatteryFriendlyMode(val);
                _userSettingsService.IsInBatteryFriendlyMode = val;
            });
            
            buildInfoPanel.LoadAndShowVersionAndUserID();

            // The input field starts with the stored name. Its save signal routes to
            // HandleSaveName, which also closes the dialog.
            playerNameInputPanel.inputField.text = _userDataModel.progress.name;
            playerNameInputPanel.saveNameSignal.AddListener(HandleSaveName);
            
            betaInfoButton.AddClickListener(() =>
            {
                _trackingService.TrackGenericEvent("beta_popup_settings", null);                
                // The beta info dialog command is started but not waited on here, and the same
                // holds for the attribution dialog below.
                _commandFactory.Get<ShowModalDialogCommand<BetaInfoRoot>>().ExecuteAsync();
            });
            
            copyrightAttributionButton.AddClickListener(() =>
            {
                _commandFactory.Get<ShowModalDialogCommand<CopyrightAttributionRoot>>().ExecuteAsync();
            });
        }
        
        void HandleSaveName(string playerName)
        {
            // The new name is written into the model before the save command runs, and then the
            // dialog dismisses itself.
            _userDataModel.progress.name = playerName;
            _commandFactory.Get<SaveUserDataCommand>().Execute();

            Dismiss();
        }

        private void HandleCloseButton()
        {
            Dismiss();
        }

        private void HandleEmptySpaceButton()
        {
            Dismiss();
        }

        protected override Sequence CreateOpenSequence()
        {
            // The open sequence slides the panel in from local x 1500 over 0.3 s using From().
            // SetUpdate(true) keeps it running while the game time scale is paused or scaled.
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill(true)
                .SetUpdate<Sequence>(true)
                .Insert(0, canvasGroup.transform.DOLocalMoveX(1500, 0.3f).From())
                .InsertCallback(0, () => { });
        }

        protected override Sequence CreateCloseSequence()
        {
            // The close sequence slides the panel back out to local x 1500 in 0.2 s, mirroring the
            // open slide.
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill(true)
                .SetUpdate<Sequence>(true)
                .Insert(0, canvasGroup.transform.DOLocalMoveX(1500, 0.2f));
        }

        protected override Sequence CreateSuspendSequence()
        {
            // The suspend sequence fades the panel out and moves it off in 0.05 s, and turns off
            // interaction and raycast blocking at time 0, so a covered panel ignores taps at once.
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill(true)
                .SetUpdate<Sequence>(true)
                .Insert(0, canvasGroup.DOFade(0, 0.05f))
                .Insert(0, canvasGroup.transform.DOLocalMoveX(1500, 0.05f))
                .InsertCallback(0, () =>
                    {
                        canvasGroup.interactable = false;
                        canvasGroup.blocksRaycasts = false;
                    }
                );
        }

        protected override Sequence CreateResumeSequence()
        {
            // The resume sequence waits 0.05 s, then fades the panel in and slides it back to x 0
            // over 0.1 s. Interaction is turned back on at 0.15 s, just as the tweens end, so taps
            // during the return are ignored.
            return DOTween.Sequence()
                .SetRecyclable(true)
                .SetAutoKill(true)
                .SetUpdate<Sequence>(true)
                .Insert(0.05f, canvasGroup.DOFade(1, 0.1f))
                .Insert(0.05f, canvasGroup.transform.DOLocalMoveX(0, 0.1f))
                .InsertCallback(0.15f, () =>
                    {
                        canvasGroup.interactable = true;
                        canvasGroup.blocksRaycasts = true;
                    }
                );
        }
    }
}
