/*
 * Fires a funnel step when the move count reaches a configured value. It looks up the current
 * level in LEVEL_MOVE, then the round's movesMade in that level's table, and tracks the step if
 * both keys exist.
 */
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class TrackMoveMadeCommand : BaseCommand
    {
        [Inject]
        protected RoundModel _roundModel;

        public void Execute()
        {
            if (application.FunnelConstants.LEVEL_MOVE.ContainsKey(this._roundModel.level)) {
                var levelFunnelSteps = application.FunnelConstants.LEVEL_MOVE[this._roundModel.level];
                var coreData = PuzzleCore.Injector.Get<PuzzleCore.Round>();
                // For example, a level entry keyed at 3 fires only on the call where movesMade
                // equals 3.
                if (levelFunnelSteps.ContainsKey(coreData.movesMade)) {
                    this._commandFactory.Get<application.TrackFunnelCommand>().Execute(levelFunnelSteps[coreData.movesMade]);
                }
            }
        }
    }
}
