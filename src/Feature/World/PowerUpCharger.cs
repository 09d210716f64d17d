/*
 * Charges the power-up by the configured powerUpChargerValue for matches with a positive
 * blockCount and a totalLineLength under five, passing the active entity's view position.
 */
namespace PuzzleCore {
    class PowerUpCharger : Feature {
        [Inject] PowerUp powerUp;
        [Inject] PowerUpView powerUpView;
        [Inject] Configuration configuration;

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                powerUp.Charge(configuration.core.powerUpChargerValue, match.activeEntity.view.transform.position);
                return true;
            }

            return false;
        }
    }
}
