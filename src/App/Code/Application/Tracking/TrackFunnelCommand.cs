/*
 * Forwards one funnel step to the injected tracking service's TrackFunnel when the command is
 * executed.
 */
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class TrackFunnelCommand : BaseCommand
    {
        [spiritbubbles.Inject] protected ITrackingService _trackingService;
		
        public void Execute(FunnelStep step)
        {
            _trackingService.TrackFunnel(step);
        }
    }
}
