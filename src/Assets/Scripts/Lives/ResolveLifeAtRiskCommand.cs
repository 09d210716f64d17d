using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class ResolveLifeAtRiskCommand : BaseCommand
    {
        /// <summary>
        /// For counting life spent when user quits.
        /// </summary>
        private const int EXPECTED_ROUND_LENGTH_MINUTES = 4;

        [Inject]
        protected UserDataModel _userDataModel;

        public void Execute(bool didWin, bool isOutsideGameplay)
        {
            Lives lives = _userDataModel.progress.lives;

            if (lives.isAtRiskOfLosingLife)
            {
                if (!didWin)
                {
                    if (lives.amount <= 0)
                    {
                        SBDebug.LogError("Attempting to resolve life at risk when out of lives.");
                    }

                    if (isOutsideGameplay)
                    {
                        // If the lives usage is resolved outside gameplay, we don't know if the user won or lost.
                        // To avoid lossing lives when an internet connection lags but the round was actually won,
                        //   we determine the lose time by using fixed round length from begin round.

                        TimeSpan expectedDuration = new TimeSpan(0, EXPECTED_ROUND_LENGTH_MINUTES, 0);
                        DateTime expectedLoseTime = lives.TimeLifeMarkedAtRisk.Add(expectedDuration);
                        DateTime now = DateTime.UtcNow;
                        if (expectedLoseTime > now)
                        {
                            expectedLoseTime = now;
                        }
                        _commandFactory.Get<UseLifeCommand>().Execute(expectedLoseTime);
                    }
                    else
                    {
                        _commandFactory.Get<UseLifeCommand>().Execute(DateTime.UtcNow);
                    }
                }

                lives.isAtRiskOfLosingLife = false;

                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
        }
    }
}
