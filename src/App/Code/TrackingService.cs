/*
 * Implements the tracking service interface with empty bodies. Every call returns at once, records
 * nothing and ignores its arguments, null dictionaries included. It can be bound wherever
 * ITrackingService is injected.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

using Alsanor.Services.Tracking.Parameters;
using Alsanor.Services.Tracking.RoundTracker;

namespace alsanor.switchcraft.application {
    
    public class MockTrackingService : ITrackingService, IInjectable {
        /// <summary>
        /// The provider is never queried, so its AddParametersTo does not run.
        /// </summary>
        public void OnApplicationIsReady(IParameterProvider provider) { }
        /// <summary>
        /// Leaves the dictionary untouched. When this class is bound, the exception updater in the
        /// error service adds no tracking keys to report meta.
        /// </summary>
        public void AddAllParametersToExternalTrackingCall(Dictionary<string, object> data) { }
        public void Reset() { }
        public void TrackStartOfRound(int level, Dictionary<string, object> data = null) { }
        public void TrackEndOfRound(int level, RoundTracker.RoundOutcome outcome, Dictionary<string, object> data = null) { }
        public void TrackQuestConversation(Dictionary<string, object> data) { }
        public void TrackDecoration(string slotId, string action, string decorationId = null) { }
        public void TrackGenericEvent(string type, Dictionary<string, object> data = null) { }
        public void TrackBoost(Dictionary<string, object> data) { }
        public void TrackVideoAd(Dictionary<string, object> data) { }
        public void TrackFunnel(FunnelStep step) { }
    }
}
