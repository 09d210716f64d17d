/*
 * Subscribes to the timer engine's once-per-second signal on construction and unsubscribes on
 * teardown. Each signal runs UpdateLivesCommand with the time the signal supplies, so lives refill
 * only while this controller is alive.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class LivesController : BaseCommandController
    {
        [Inject]
        protected ITimerServiceEngine _timerServiceEngine;

        protected override void OnPostConstruct()
        {
            _timerServiceEngine.perSecondUpdateSignal.AddListener(HandlePerSecondUpdate);
        }

        protected override void OnDeconstruct()
        {
            _timerServiceEngine.perSecondUpdateSignal.RemoveListener(HandlePerSecondUpdate);
        }

        private void HandlePerSecondUpdate(DateTime now)
        {
            _commandFactory.Get<UpdateLivesCommand>().Execute(now);
        }
    }
}
