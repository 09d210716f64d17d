/*
 * Pause menu that dismisses with Resume or GiveUp. The resume button, the empty-space button and
 * back all resume, and the give-up button gives up. The sound and music toggles drive
 * IAudioService with inverted meaning. The open and close sequences animate the panel and slide
 * its controls, and the suspend and resume sequences are empty.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using UnityEngine.UI;
using DG.Tweening;
using Alsanor.Signals;

namespace alsanor.switchcraft.gameplay
{
	public class GameplayPauseDialogRoot : AnimatedModalSceneRoot<GameplayPauseDialogRoot.Result>
	{
        public enum Result
        {
            Resume,
            GiveUp,
        }

		public Button emptySpaceButton;
		public Button resumeButton;
		public Toggle soundsToggle;
		public Toggle musicToggle;
		public Button giveUpButton;
        const float ANIMATION_OFFSET = 200;

        [Inject]
		protected IAudioService _audioService;

        public override bool RequiresDarkBackground => true;

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            resumeButton.AddClickListener(() => { this.Dismiss(Result.Resume); });
            this.emptySpaceButton.AddClickListener(() => { this.Dismiss(Result.Resume); });
            this.giveUpButton.AddClickListener(() => { this.Dismiss(Result.GiveUp); });
            // A toggle's on state means the sound is off. It starts as the negation of IsSoundOn,
            // and a change calls ToggleSound with the negated value. Example: turning the toggle
            // on calls ToggleSound(false). Music works the same way.
            this.soundsToggle.isOn = !this._audioService.IsSoundOn;
            this.soundsToggle.AddClickListener((bool val) => { this._audioService.ToggleSound(!val); });
            this.musicToggle.isOn = !this._audioService.IsMusicOn;
            this.musicToggle.AddClickListener((bool val) => { this._audioService.ToggleMusic(!val); });
        }

        protected override bool HandleBackButton()
        {
            Dismiss(Result.Resume);
            return true;
        }

        protected override Sequence CreateOpenSequence()
        {
            // Everything starts at time 0. The panel fades in from alpha 0 over 0.3 s. Each
            // control slides in from 200 units right of its place, with music, sounds and give-up
            // taking 0.1, 0.2 and 0.3 s, so they arrive staggered.
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.0f, this.canvasGroup.DOFade(0.0f, 0.3f).From())
                .Insert(0.0f, this.musicToggle.transform.DOLocalMoveX(this.musicToggle.transform.localPosition.x + ANIMATION_OFFSET, 0.1f).From())
                .Insert(0.0f, this.soundsToggle.transform.DOLocalMoveX(this.soundsToggle.transform.localPosition.x + ANIMATION_OFFSET, 0.2f).From())
                .Insert(0.0f, this.giveUpButton.transform.DOLocalMoveX(this.giveUpButton.transform.localPosition.x + ANIMATION_OFFSET, 0.3f).From())
                ;
        }

        protected override Sequence CreateCloseSequence()
        {
            // The panel fades out in 0.15 s while each control moves 200 units right of where it
            // is. The durations are reversed from opening: music 0.3, sounds 0.2, give-up 0.1 s.
            return DOTween.Sequence().SetRecyclable(true).SetAutoKill(true).SetUpdate(true)
                .Insert(0.0f, this.canvasGroup.DOFade(0.0f, 0.15f))
                .Insert(0.0f, this.musicToggle.transform.DOLocalMoveX(ANIMATION_OFFSET, 0.3f).SetRelative(true))
                .Insert(0.0f, this.soundsToggle.transform.DOLocalMoveX(ANIMATION_OFFSET, 0.2f).SetRelative(true))
                .Insert(0.0f, this.giveUpButton.transform.DOLocalMoveX(ANIMATION_OFFSET, 0.1f).SetRelative(true))
                ;
        }

        /// <summary>
        /// Empty sequences, so suspending or resuming this dialog plays no animation.
        /// </summary>
        protected override Sequence CreateSuspendSequence()
        {
            return DOTween.Sequence();
        }


        protected override Sequence CreateResumeSequence()
        {
            return DOTween.Sequence();
        }
    }
}
