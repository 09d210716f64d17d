/*
 * Holds mutable state for the round being played: its start parameters, level, tracking flags,
 * purchase and booster counters, and the ids of the pre-game boosters used.
 */
using System;
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
    public class RoundModel : IInjectable
    {
        public GameplayStartParameters startParameters;
        public int level;
        public bool isTrackingSupressed;
        public bool wasEndTracked;
        public int extraMovesBought;
        public int movesGiven;
        public int boostTileDestroyBought;
        public int boostTileDestroyUsed;
        public bool wasPerformanceMeasured;
        public bool isLevelHard;
        public List<string> preGameBoostersUsed = new List<string>();

        /// <summary>
        /// Writes 1 or 0 flags for three specific pre-game booster ids, overwriting any existing
        /// keys; other ids in the list are ignored. For example, ["RainbowPreGame"] gives
        /// bst_rainbow_pg_used = 1 and the other two flags 0.
        /// </summary>
        public void AddPreBoostersUsage(Dictionary<string, object> data)
        {
            var bomb = preGameBoostersUsed.Contains("LineAndBombPreGame");
            var rainbow = preGameBoostersUsed.Contains("RainbowPreGame");
            var double_ = preGameBoostersUsed.Contains("DoubleObjectiveRemoverGemPreGame");

            data["bst_bomb_line_used"] = bomb ? 1 : 0;
            data["bst_rainbow_pg_used"] = rainbow ? 1 : 0;
            data["bst_double_used"] = double_ ? 1 : 0;
        }
    }
}
