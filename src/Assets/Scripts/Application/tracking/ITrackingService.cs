/*
 * Analytics contract. It tracks rounds by level and outcome, quest conversations, decoration slot
 * actions, boosts, video ads, funnel steps and generic typed events, and most calls take a
 * free-form data dictionary. It also receives a parameter provider when the application is ready
 * and can add all parameters to an outgoing data dictionary.
 */
using System.Collections.Generic;
using Alsanor.Services.Tracking.Parameters;
using Alsanor.Services.Tracking.RoundTracker;

namespace alsanor.switchcraft.application
{
    public interface ITrackingService
    {
        void OnApplicationIsReady(IParameterProvider provider);
        void AddAllParametersToExternalTrackingCall(Dictionary<string, object> data);
        void Reset();
        void TrackStartOfRound(int level, Dictionary<string, object> data = null);
        void TrackEndOfRound(int level, RoundTracker.RoundOutcome outcome, Dictionary<string, object> data = null);
        void TrackQuestConversation(Dictionary<string, object> data);
        void TrackDecoration(string slotId, string action, string decorationId = null);
        void TrackGenericEvent(string type, Dictionary<string, object> data = null);
        void TrackBoost(Dictionary<string, object> data);
        void TrackVideoAd(Dictionary<string, object> data);
        void TrackFunnel(FunnelStep step);
    }
}
