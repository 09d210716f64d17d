/*
 * Logs a breadcrumb and forwards a tracking call to the injected Adjust service. Any exception is
 * caught, so a tracking failure is logged as an error instead of reaching the caller.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class TrackAdjustEventCommand : BaseCommand
    {
        [Inject]
        protected IAdjustService _adjustService;

        public void Execute(string eventToken, bool trackOnce)
        {
            try
            {
                SBDebug.AddBreadcrumb("Track adjust event: " + eventToken);
                _adjustService.Track(eventToken, trackOnce);
            }
            catch (System.Exception e)
            {
                SBDebug.LogError(e, "Error tracking event for Adjust SDK: " + eventToken);
            }
        }
    }
}
