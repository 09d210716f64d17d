/*
 * Grants lives that have come due by the given time, one per elapsed increment interval, up to
 * livesMax, saving after each. Each step moves the next increment time forward by
 * livesIncrementTimeSeconds from the previous due time, not from now, so time spent offline
 * catches up. For example, three intervals past due with two lives missing adds two lives.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class UpdateLivesCommand : BaseCommand
    {
        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected IConfigService _configService;

        public void Execute(DateTime now)
        {
            GeneralConfig config = _configService.GetConfig<GeneralConfig>();
            Lives lives = _userDataModel.progress.lives;

            while (lives.amount < config.livesMax
                && lives.NextIncrementTime <= now)
            {
                _commandFactory.Get<AddLifeCappedCommand>().Execute();
                lives.nextIncrementTimeTicks = lives.NextIncrementTime.AddSeconds((float)config.livesIncrementTimeSeconds).Ticks;
                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
        }
    }
}
