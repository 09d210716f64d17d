/*
 * Modal dialog whose two buttons dismiss it with the matching Result. The back button behaves like
 * the close button.
 */
using UnityEngine.UI;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class JournalPlayMoreLevelsRoot : AnimatedModalSceneRoot<JournalPlayMoreLevelsRoot.Result>
    {
        public enum Result
        {
            Close,
            PlayMoreLevels
        }

        public Button playMoreLevelsButton;
        public Button closeButton;

        public JournalPlayMoreLevelsRoot() { }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            // Both listeners are attached after the base setup has run.
            playMoreLevelsButton.AddClickListener(() => Dismiss(Result.PlayMoreLevels));
            closeButton.AddClickListener(HandleCloseButton);
        }

        private void HandleCloseButton()
        {
            Dismiss(Result.Close);
        }

        /// <summary>
        /// Dismisses with Close, then returns true to report the back press as handled.
        /// </summary>
        protected override bool HandleBackButton()
        {
            HandleCloseButton();
            return true;
        }
    }
}
