/*
 * Leaves gameplay by dispatching the application's loadHub signal and does nothing else.
 */
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayLeaveToHubCommand : BaseCommand
    {
        [Inject] protected ApplicationSignals _applicationSignals;

        public void Execute()
        {
            _applicationSignals.loadHub.Dispatch();
        }
    }
}
