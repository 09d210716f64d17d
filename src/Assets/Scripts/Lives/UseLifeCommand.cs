/*
 * Spends one life at the given time and saves.
 */
using System;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class UseLifeCommand : BaseCommand
    {
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected UserDataModel _userDataModel;

        public void Execute(DateTime now)
        {
            GeneralConfig config = _configService.GetConfig<GeneralConfig>();
            Lives lives = _userDataModel.progress.lives;

            // Below the cap the running timer is left alone, so losing a life during a refill does
            // not delay the next increment.
            if (lives.amount == config.livesMax)
            {
                // If the player was full on lives and loses a life, the timer starts from 0.
                lives.nextIncrementTimeTicks = now.AddSeconds(config.livesIncrementTimeSeconds).Ticks;
            }

            // The amount is clamped at zero, so a call with no lives left only saves.
            lives.amount = Mathf.Max(0, lives.amount - 1);

            _commandFactory.Get<SaveUserDataCommand>().Execute();
        }
    }
}
