/*
 * Predicts when lives will be full again. At the cap it returns now. Otherwise it returns the next
 * increment time plus one interval for each further missing life.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class CalculateLivesRefilledTimeCommand : BaseCommand
    {
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected UserDataModel _userDataModel;

        public DateTime Execute(DateTime now)
        {
            Lives lives = _userDataModel.progress.lives;
            GeneralConfig config = _configService.GetConfig<GeneralConfig>();

            if (lives.amount == config.livesMax)
            {
                return now;
            }

            int livesToGain = config.livesMax - lives.amount;

            DateTime refillFinishTime = lives.NextIncrementTime;

            // The first missing life arrives at NextIncrementTime itself, so one interval fewer is
            // added. For example, 2 of 5 lives with 30-second increments gives NextIncrementTime
            // plus 60 seconds.
            livesToGain--;

            for (; livesToGain > 0; livesToGain--)
            {
                refillFinishTime = refillFinishTime.AddSeconds((float)config.livesIncrementTimeSeconds);
            }

            return refillFinishTime;
        }
    }
}
