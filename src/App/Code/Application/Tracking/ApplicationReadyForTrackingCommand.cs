/*
 * Passes the injected ApplicationTrackingParameterProvider to the tracking service's
 * OnApplicationIsReady. Both fields must be injected before Execute runs, or the call throws a
 * null reference.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    /**<summary>Call onApplicationIsReady on tracking service</summary>**/
    public class ApplicationReadyForTrackingCommand : BaseCommand
    {
        [Inject] protected ITrackingService _trackingService;
        [Inject] protected ApplicationTrackingParameterProvider _applicationTrackingParameterProvider;

        public void Execute()
        {
            _trackingService.OnApplicationIsReady(_applicationTrackingParameterProvider);
        }
    }
}
