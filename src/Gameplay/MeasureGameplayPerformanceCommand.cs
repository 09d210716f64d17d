/*
 * Starts frame-rate performance detection at most once per RoundModel. The wasPerformanceMeasured
 * flag is set before the start call, with an argument of 2.0f.
 */
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class MeasureGameplayPerformanceCommand : BaseCommand
    {
        [Inject]
        protected RoundModel _roundModel;

        [Inject]
        protected application.IFrameRateService _frameRateService;

        public void Execute()
        {
            if (!this._roundModel.wasPerformanceMeasured) {
                this._roundModel.wasPerformanceMeasured = true;
                this._frameRateService.StartPerformanceDetection(20.0f / 10);
            }
        }
    }
}
