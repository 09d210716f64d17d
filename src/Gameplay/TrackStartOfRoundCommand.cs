/*
 * Sends the start-of-round event for the current level unless tracking is suppressed. Its data
 * holds only the pre-booster usage entries from RoundModel.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class TrackStartOfRoundCommand : BaseCommand
    {
        [Inject]
        protected application.ITrackingService _trackingService;

        [Inject]
        protected RoundModel _roundModel;

        public void Execute()
        {
            if (this._roundModel.isTrackingSupressed) {
                return;
            }

            Dictionary<string, object> data = new Dictionary<string, object>();

            this._roundModel.AddPreBoostersUsage(data);

            this._trackingService.TrackStartOfRound(this._roundModel.level, data);
        }
    }
}
