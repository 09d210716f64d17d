/*
 * Yes/no modal dialog that dismisses with a Result. The yes button gives Yes, while the no button
 * and the back button both give No.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using UnityEngine.UI;
using DG.Tweening;

namespace alsanor.switchcraft.gameplay
{
	public class GameplayGiveUpDialogRoot : AnimatedModalSceneRoot<GameplayGiveUpDialogRoot.Result>
	{
        public enum Result
        {
            Yes,
            No
        }

		public Button noButton;
		public Button yesButton;

        protected override bool HandleBackButton()
        {
            // Back counts as declining. It returns true, as the other dialogs' back handlers do
            // after dismissing.
            this.Dismiss(Result.No);
            return true;
        }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            this.noButton.AddClickListener(() => { this.Dismiss(Result.No); });
            this.yesButton.AddClickListener(() => { this.Dismiss(Result.Yes); });
        }
	}
}
