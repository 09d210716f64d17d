/*
 * Applies configs fetched earlier and starts a new fetch. It blocks only when the last successful
 * fetch is over a day old, then waits up to three seconds and applies whatever arrived.
 */
using System;
using System.Collections;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class ConfigServiceSwitchAndFetchCommand : AsyncCommand
    {
        [Inject]
        protected IConfigService _configService;
			
        private const int WAIT_IF_CONFIG_OLDER_THAN_DAYS = 1;

        private const float WAIT_FOR_CONFIGS_TIMEOUT = 3f;

        protected override IEnumerator Run()
        {
            _configService.SwitchToPendingConfigs();
            _configService.FetchConfigs();

            DateTime timeStampOfLastSuccessfulFetch = _configService.TimeOfLastSuccessfulFetch();
            DateTime now = DateTime.UtcNow;
            // A missing timestamp reads as DateTime.MinValue, so a first run, or one after
            // ApplicationRestarter, counts as stale. A fetch 30 hours ago also exceeds the 24-hour
            // limit.
            bool wasLongAgoSinceLastSuccessfulFetch = (now.Subtract(timeStampOfLastSuccessfulFetch) > TimeSpan.FromDays(WAIT_IF_CONFIG_OLDER_THAN_DAYS));
            if(wasLongAgoSinceLastSuccessfulFetch)
            {
                yield return StartCoroutine(WaitForConfigsRoutine());
            }
        }

        private IEnumerator WaitForConfigsRoutine()
        {
            yield return _commandFactory.Get<WaitWhileLoadingCommand>().ExecuteAsync(WAIT_FOR_CONFIGS_TIMEOUT,
                () => { return _configService.IsFetching() ? 0f : 1f; });
          
            _configService.SwitchToPendingConfigs();
        }
    }
}
