/*
 * Sends a booster tracking event that carries the round state at that moment, unless the round
 * model has tracking suppressed. It gathers the round id from the round tracker, moves given and
 * extra moves bought from the round model, moves made and left from the puzzle-core Round, and
 * objective progress from another command. It then hands the dictionary to the tracking service.
 */
using PuzzleCore;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using Alsanor.Services.Tracking;
using alsanor.switchcraft.application;
using System.Collections.Generic;

namespace alsanor.switchcraft.gameplay
{
    public class TrackInGameBoosterCommand : BaseCommand
    {
        [Inject] protected ITrackingService _trackingService;
        [Inject] protected RoundModel _roundModel;
        
        public void Execute(string action) {
            // When tracking is suppressed, nothing is built or sent, and the objective progress
            // command is not run.
            if (_roundModel.isTrackingSupressed)
            {
                return;
            }
            Dictionary<string, object> extraData = new Dictionary<string, object>();
            extraData["action"] = action;
            extraData["round_id"] = Tracking.roundTracker.GetRoundData().roundId;
            Round pcRound = Injector.Get<Round>();
            extraData["mmove"] = _roundModel.movesGiven;
            extraData["move"] = pcRound.movesMade;
            extraData["mvsleft"] = pcRound.movesLeft;
            extraData["mvs_xtra"] = _roundModel.extraMovesBought;
            extraData["obj_pr"] = _commandFactory.Get<CalculateObjectiveProgressCommand>().Execute();
            
            _trackingService.TrackBoost(extraData);
        }
    }
}
