/*
 * Shows a modal that announces the player's current chapter. The chapter number comes from the
 * saved story progress and fills the title, and the chapter list gives the subtitle for that same
 * number. The continue button and the back button both dismiss the modal, and the tap-to-continue
 * prompt appears only after a delay.
 */
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class ChapterAnnouncementRoot : AnimatedModalSceneRoot {
        public TextMeshProUGUI titleLabel, subtitleLabel, tapToContinueLabel;
        public Button continueButton;

        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected ChapterModel _chapterModel;

        [Inject]
        protected CommandFactory _commandFactory;

        public override bool RequiresDarkBackground => false;

        public override void OnPostConstruct() {
            base.OnPostConstruct();
            ButtonExtensions.AddClickListener(continueButton, HandleContinueButton);
            int chapterNumber = _userDataModel.progress.storyProgress.currentChapter;
            titleLabel.text = $"Chapter {chapterNumber}";
            subtitleLabel.text = _chapterModel.chapterList.GetChapter(chapterNumber).title;
            // The prompt starts fully transparent so the tween below fades it from 0 to 1,
            // reaching full opacity 2.3 seconds after construction.
            tapToContinueLabel.alpha = 0;
            tapToContinueLabel.DOFade(1, 0.3f).SetDelay(2.0f);
        }

        protected override bool HandleBackButton() {
            HandleContinueButton();
            return true;
        }

        private void HandleContinueButton() {
            Dismiss();
        }

        /// <summary>
        /// Both sequences are empty, so opening and closing add no animation of their own.
        /// </summary>
        protected override Sequence CreateOpenSequence() {
            return DOTween.Sequence();
        }

        protected override Sequence CreateCloseSequence() {
            return DOTween.Sequence();
        }
    }
}
