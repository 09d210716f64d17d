/*
 * Resets the shared conversation tracking model for a new quest conversation. It records the quest
 * id and the local start time, which later tracking events measure elapsed seconds from, and
 * zeroes the tap count.
 */
using System;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class SetupQuestConversationTrackingCommand : BaseCommand {
        [Inject]
        protected QuestConversationTrackingModel _trackingModel;

        public void Execute(string questId) {
            _trackingModel.questId = questId;
            _trackingModel.startedAt = DateTime.Now;
            _trackingModel.tapsToContinueCount = 0;
        }
    }
}
