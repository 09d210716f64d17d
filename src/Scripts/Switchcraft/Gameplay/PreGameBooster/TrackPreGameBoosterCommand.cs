/*
 * Sends a booster tracking event whose only extra data is the action string, e.g. "buy". Unlike
 * the in-round version, it attaches no round state and makes no suppression check.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using Alsanor.Services.Tracking;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class TrackPreGameBoosterCommand : BaseCommand
    {
        [Inject] protected ITrackingService _trackingService;
        
        public void Execute(string action) {
            Dictionary<string, object> extraData = new Dictionary<string, object>();
            extraData["action"] = action;
            
            _trackingService.TrackBoost(extraData);
        }
    }
}
