/*
 * A modal quit confirmation. The close button, the continue button and the device back button all
 * dismiss with Back; only the quit button dismisses with Quit. HandleBackButton returns true after
 * dismissing.
 */
using UnityEngine.UI;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.hub
{
	public class QuitDialogRoot : AnimatedModalSceneRoot<QuitDialogRoot.UserAction>
	{
		public enum UserAction
		{
			Back,
			Quit
		}

		public Button closeButton;
		public Button continueButton;
		public Button quitButton;

		public override void OnPostConstruct()
		{
			closeButton.AddClickListener(HandleCloseButton);
			continueButton.AddClickListener(HandleCloseButton);
			quitButton.AddClickListener(HandleQuitButton);
		}

		protected override bool HandleBackButton()
		{
			HandleCloseButton();
			return true;
		}

		private void HandleQuitButton()
		{
			Dismiss(UserAction.Quit);
		}

		private void HandleCloseButton()
		{
			Dismiss(UserAction.Back);
		}
	}
}
