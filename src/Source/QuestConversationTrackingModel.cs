/*
 * Holds tracking data for one quest conversation: quest id, start time, tap-to-continue count.
 */
using System;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.hub {
    public class QuestConversationTrackingModel : IInjectable {
        public string questId;
        public DateTime startedAt;
        public int tapsToContinueCount;
    }
}
