/*
 * Sends a quest conversation event to the tracking service, tagged with the quest id and the whole
 * seconds since setup started the conversation. It then records a funnel step for starts and ends
 * of quests listed in the funnel tables, and for every "symbol" action.
 */
using System;
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {
    public class TrackQuestConversationCommand : BaseCommand {
        [Inject]
        protected ITrackingService _trackingService;

        [Inject]
        protected QuestConversationTrackingModel _trackingModel;

        public void Execute(string action, Dictionary<string, object> data = null) {
            // A supplied dictionary is changed in place, and its "id", "time" and "action" keys
            // are overwritten.
            data = data ?? new Dictionary<string, object>();
            string questId = _trackingModel.questId;
            data["id"] = questId;
            DateTime endedAt = DateTime.Now;
            // The fractional part is truncated by the int cast, so 90.9 seconds since startedAt is
            // sent as 90.
            int secondsTakenForConversation = (int)(endedAt - _trackingModel.startedAt).TotalSeconds;
            data["time"] = secondsTakenForConversation;
            data["action"] = action;
            _trackingService.TrackQuestConversation(data);
            TrackFunnel(action, questId);
        }

        private void TrackFunnel(string action, string questId) {
            // Quests missing from QUEST_START or QUEST_FINISH get no funnel step. A "symbol"
            // action always records the same step, whatever the quest.
            if (action == "start" && FunnelConstants.QUEST_START.ContainsKey(questId)) {
                _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.QUEST_START[questId]);
            }
            else if (action == "end" && FunnelConstants.QUEST_FINISH.ContainsKey(questId)) {
                _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelConstants.QUEST_FINISH[questId]);
            }
            else if (action == "symbol") {
                _commandFactory.Get<TrackFunnelCommand>().Execute(FunnelStep.quest1_symbol_success);
            }
        }
    }
}
