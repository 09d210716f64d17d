/*
 * Flags that a life may be lost, stores the given time as ticks and saves. If a life is already at
 * risk, it logs an error but still overwrites the timestamp with the new time.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class MarkLifeAtRiskCommand : BaseCommand
    {
        [Inject]
        protected UserDataModel _userDataModel;

        public void Execute(DateTime now)
        {
            Lives lives = _userDataModel.progress.lives;

            if (lives.isAtRiskOfLosingLife)
            {
                SBDebug.LogError("Marking Life at risk when life already at risk.");
            }

            lives.isAtRiskOfLosingLife = true;
            lives.timeLifeMarkedAtRiskTicks = now.Ticks;

            _commandFactory.Get<SaveUserDataCommand>().Execute();
        }
    }
}
