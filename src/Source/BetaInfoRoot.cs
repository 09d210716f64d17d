/*
 * Sets up the beta-info modal: once constructed, it wires the close button to Dismiss, runs
 * UnlockFeatureCommand for BETA_INFO_CHECKED as soon as the modal is built, then dispatches the
 * hub's updateHub signal.
 */
using UnityEngine.UI;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class BetaInfoRoot : AnimatedModalSceneRoot {
        public Button closeButton;

        [Inject]
        protected CommandFactory _commandFactory;
        
        [Inject]
        protected HubSignals _hubSignals;

        public override void OnPostConstruct() {
            base.OnPostConstruct();
            closeButton.AddClickListener(Dismiss);
            _commandFactory.Get<UnlockFeatureCommand>().Execute(UnlockableFeatures.BETA_INFO_CHECKED);
            _hubSignals.updateHub.Dispatch();
        }
    }
}
