/*
 * Restarts the round by asking the application to reload gameplay with the start parameters that
 * GameplayStartupCommand stored in RoundModel, so the same parameters apply again.
 */
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayRestartCommand : BaseCommand
    {
        [Inject] protected ApplicationSignals _applicationSignals;
        [Inject] protected RoundModel _roundModel;


        public void Execute()
        {
            _applicationSignals.reloadGameplay.Dispatch(_roundModel.startParameters);
        }
    }
}
