/*
 * A confirmation modal that hands its opener a Yes or No result: the yes button answers Yes, while
 * the no button and the back button both answer No, each by calling Dismiss. Configure fills in
 * the warning and both button captions, and changes nothing else. All four transition factories
 * return a new, empty DOTween sequence, so opening, closing, suspending and resuming happen at
 * once while the base class still gets a sequence to run.
 */
using DG.Tweening;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace alsanor.switchcraft.hub
{
    public class AreYouSureDialogRoot : AnimatedModalSceneRoot<AreYouSureDialogRoot.Result>
    {
        public enum Result
        {
            Yes,
            No
        }

        public TextMeshProUGUI warningTextLabel;
        public Button noButton;
        public TextMeshProUGUI noButtonLabel;
        public Button yesButton;
        public TextMeshProUGUI yesButtonLabel;

        /// <summary>
        /// The back button never cancels silently here; it always resolves the dialog as No.
        /// </summary>
        protected override bool HandleBackButton()
        {
            Dismiss(Result.No);
            return true;
        }

        /// <summary>
        /// The base setup runs first, and then each button is wired to end the dialog with its own
        /// answer.
        /// </summary>
        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            noButton.AddClickListener(() =>
            {
                Dismiss(Result.No);
            });

            yesButton.AddClickListener(() =>
            {
                Dismiss(Result.Yes);
            });
        }

        /// <summary>
        /// Sets only the three label texts; the listeners and the answers they give stay fixed.
        /// </summary>
        public void Configure(string warningText, string textForNo, string textForYes)
        {
            warningTextLabel.text = warningText;
            noButtonLabel.text = textForNo;
            yesButtonLabel.text = textForYes;
        }
    
        protected override Sequence CreateOpenSequence()
        {
            // skip opening animation
            return DOTween.Sequence();
        }

        protected override Sequence CreateCloseSequence()
        {
            // skip closing animation
            return DOTween.Sequence();
        }

        protected override Sequence CreateSuspendSequence()
        {
            // skip switching animation
            return DOTween.Sequence();
        }

        protected override Sequence CreateResumeSequence()
        {
            // skip switching animation
            return DOTween.Sequence();
        }
	}
}
