/*
 * Sends one end-of-round tracking event per round. Each RoundModel reports only once, and nothing
 * is sent while tracking is suppressed. It maps the reason to a RoundTracker outcome and builds a
 * flat dictionary from RoundModel fields and PuzzleCore round tracking counters. It sends the
 * dictionary with the level, marks the round as tracked, and on a win may send a per-level event.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using Alsanor.Services.Tracking.RoundTracker;

namespace alsanor.switchcraft.gameplay
{
    public class TrackEndOfRoundCommand : BaseCommand
    {
        [Inject]
        protected application.ITrackingService _trackingService;

        [Inject]
        protected RoundModel _roundModel;

        [Inject]
        protected application.IAdjustService _adjustService;

        public void Execute(EndOfRoundReason reason)
        {
            // Once any reason has been tracked, later calls return here. For example, a Cancelled
            // after a Won sends nothing more.
            if (this._roundModel.wasEndTracked) {
                return;
            }

            // Suppression returns before wasEndTracked is set, so the round stays unmarked.
            if (this._roundModel.isTrackingSupressed) {
                return;
            }

            // An unknown reason logs an error but still sends the event as RoundLost.
            RoundTracker.RoundOutcome outcome = RoundTracker.RoundOutcome.RoundLost;
            switch (reason) {
            case EndOfRoundReason.Lost:
                outcome = RoundTracker.RoundOutcome.RoundLost;
                break;
            case EndOfRoundReason.Won:
                outcome = RoundTracker.RoundOutcome.RoundWon;
                break;
            case EndOfRoundReason.Cancelled:
                outcome = RoundTracker.RoundOutcome.RoundQuitOrCanceled;
                break;
            default:
                SBDebug.LogError("Unexpected round outcome!", reason.ToString());
                break;
            }

            Dictionary<string, object> trackData = new Dictionary<string, object>();
            // Counters come from the PuzzleCore round at call time, while the move budget, bought
            // moves and boosts come from RoundModel.
            var coreData = PuzzleCore.Injector.Get<PuzzleCore.Round>();
            trackData["cscd"] = coreData.tracking.cascades;
            trackData["reshuffles"] = coreData.tracking.reshuffles;
            trackData["mmove"] = this._roundModel.movesGiven;
            trackData["move"] = coreData.movesMade;
            trackData["mvsleft"] = coreData.movesLeft;
            trackData["mvs_xtra"] = this._roundModel.extraMovesBought;
            trackData["obj_pr"] = this._commandFactory.Get<CalculateObjectiveProgressCommand>().Execute();
            trackData["bst_tile_dstr_bought"] = this._roundModel.boostTileDestroyBought;
            trackData["bst_tile_dstr_used"] = this._roundModel.boostTileDestroyUsed;
            // Pre-booster entries go into this same dictionary, between the boost counts and the
            // special-gem counts.
            this._roundModel.AddPreBoostersUsage(trackData);
            trackData["og_c"] = coreData.tracking.org.created;
            trackData["og_t"] = coreData.tracking.org.triggered;
            trackData["lg_c"] = coreData.tracking.lineGem.created;
            trackData["lg_t"] = coreData.tracking.lineGem.triggered;
            trackData["bg_c"] = coreData.tracking.bombGem.created;
            trackData["bg_t"] = coreData.tracking.bombGem.triggered;
            trackData["xg_c"] = coreData.tracking.xBombGem.created;
            trackData["xg_t"] = coreData.tracking.xBombGem.triggered;
            trackData["rb_c"] = coreData.tracking.rainbow.created;
            trackData["rb_t"] = coreData.tracking.rainbow.triggered;
            trackData["cr_c"] = coreData.tracking.colorReplacer.created;
            trackData["cr_t"] = coreData.tracking.colorReplacer.triggered;
            // Sum of the six *_c values above. Example: org.created 2, lineGem.created 3 and the
            // rest 0 give 5. sum_sg_t sums the six *_t values the same way.
            trackData["sum_sg_c"] = coreData.tracking.org.created + coreData.tracking.lineGem.created + coreData.tracking.bombGem.created + coreData.tracking.xBombGem.created + coreData.tracking.rainbow.created + coreData.tracking.colorReplacer.created;
            trackData["sum_sg_t"] = coreData.tracking.org.triggered + coreData.tracking.lineGem.triggered + coreData.tracking.bombGem.triggered + coreData.tracking.xBombGem.triggered + coreData.tracking.rainbow.triggered + coreData.tracking.colorReplacer.triggered;
            trackData["cr_og"] = coreData.tracking.colorReplacer.comboOrg;
            trackData["cr_lg"] = coreData.tracking.colorReplacer.comboLineGem;
            trackData["cr_bg"] = coreData.tracking.colorReplacer.comboBombGem;
            trackData["cr_xg"] = coreData.tracking.colorReplacer.comboXBombGem;
            trackData["cr_rb"] = coreData.tracking.colorReplacer.comboRainbow;
            trackData["cr_cr"] = coreData.tracking.colorReplacer.comboColorReplacer;
            trackData["rb_og"] = coreData.tracking.rainbow.comboOrg;
            trackData["rb_lg"] = coreData.tracking.rainbow.comboLineGem;
            trackData["rb_bg"] = coreData.tracking.rainbow.comboBombGem;
            trackData["rb_xg"] = coreData.tracking.rainbow.comboXBombGem;
            trackData["rb_rb"] = coreData.tracking.rainbow.comboRainbow;
            trackData["og_og"] = coreData.tracking.combos.orgOrg;
            trackData["og_lg"] = coreData.tracking.combos.orgLineGem;
            trackData["og_bg"] = coreData.tracking.combos.orgBombGem;
            trackData["og_xg"] = coreData.tracking.combos.orgXBombGem;
            trackData["lg_lg"] = coreData.tracking.combos.lineGemLineGem;
            trackData["lg_bg"] = coreData.tracking.combos.lineGemBombGem;
            trackData["lg_xg"] = coreData.tracking.combos.lineGemXBombGem;
            trackData["bg_bg"] = coreData.tracking.combos.bombGemBombGem;
            trackData["bg_xg"] = coreData.tracking.combos.bombGemXBombGem;
            trackData["xg_xg"] = coreData.tracking.combos.xBombGemXBombGem;
            // Adds all 21 combo counters recorded just above: six colorReplacer, five rainbow and
            // ten pair combos. It therefore equals the sum of the cr_*, rb_* and og_og through
            // xg_xg keys.
            trackData["sum_cmb"] = coreData.tracking.colorReplacer.comboOrg + coreData.tracking.colorReplacer.comboLineGem + coreData.tracking.colorReplacer.comboBombGem + coreData.tracking.colorReplacer.comboXBombGem + coreData.tracking.colorReplacer.comboRainbow + coreData.tracking.colorReplacer.comboColorReplacer +
                            coreData.tracking.rainbow.comboOrg + coreData.tracking.rainbow.comboLineGem + coreData.tracking.rainbow.comboBombGem + coreData.tracking.rainbow.comboXBombGem + coreData.tracking.rainbow.comboRainbow +
                            coreData.tracking.combos.orgOrg + coreData.tracking.combos.orgLineGem + coreData.tracking.combos.orgBombGem + coreData.tracking.combos.orgXBombGem + coreData.tracking.combos.lineGemLineGem + coreData.tracking.combos.lineGemBombGem + coreData.tracking.combos.lineGemXBombGem + coreData.tracking.combos.bombGemBombGem + coreData.tracking.combos.bombGemXBombGem + coreData.tracking.combos.xBombGemXBombGem;
            trackData["min_fps"] = coreData.tracking.fps.min;
            trackData["avg_fps"] = coreData.tracking.fps.avg;
            this._trackingService.TrackEndOfRound(this._roundModel.level, outcome, trackData);
            // The flag is set only after the event is sent, so a throw before this line leaves the
            // round untracked.
            this._roundModel.wasEndTracked = true;

            if (outcome == RoundTracker.RoundOutcome.RoundWon)
            {
                this.TrackLevelBeatenAdjustEvent(this._roundModel.level);
            }
        }

        /// <summary>
        /// Only levels 1, 3, 5, 10 and 20 send an event, each with its own token string and true.
        /// Other levels send nothing.
        /// </summary>
        private void TrackLevelBeatenAdjustEvent(int level)
        {
            switch (level)
            {
                case 1:
                    _commandFactory.Get<application.TrackAdjustEventCommand>().Execute("ADJUST_EVENT_TOKEN_LEVEL_1", true);
                    break;
                case 3:
                    _commandFactory.Get<application.TrackAdjustEventCommand>().Execute("ADJUST_EVENT_TOKEN_LEVEL_3", true);
                    break;
                case 5:
                    _commandFactory.Get<application.TrackAdjustEventCommand>().Execute("ADJUST_EVENT_TOKEN_LEVEL_5", true);
                    break;
                case 10:
                    _commandFactory.Get<application.TrackAdjustEventCommand>().Execute("ADJUST_EVENT_TOKEN_LEVEL_10", true);
                    break;
                case 20:
                    _commandFactory.Get<application.TrackAdjustEventCommand>().Execute("ADJUST_EVENT_TOKEN_LEVEL_20", true);
                    break;
            }
        }
    }
}
