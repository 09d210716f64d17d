/*
 * Sets up the shared Tracking library at launch, times sessions, sends game events as named
 * tracking calls, and sends each funnel step once across launches. Init must run first. It
 * configures the environment and endpoint and starts the round lifecycle, then loads the funnel
 * steps already sent and sends loading_0. Until OnApplicationIsReady runs, the session start
 * callback just returns false. After that, OnSessionStart handles session starts and the
 * application parameter provider is registered.
 */
using System;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.Services.Tracking;
using Alsanor.Services.Tracking.Parameters;
using Alsanor.Services.Tracking.RoundTracker;
using Alsanor.Core.Utilities;
using Environment = Alsanor.Services.Tracking.Parameters.Environment;
using alsanor.spiritbubbles;
using UnityEngine;
using Time = Alsanor.Core.Utilities.Time;

namespace alsanor.switchcraft.application
{
    public class TrackingService : MonoBehaviour, ITrackingService, IInjectable
    {
        /// <summary>
        /// Session and round timestamps in UTC. OnSessionEnd sets _sessionEnd, and OnSessionStart
        /// reads it to move _roundStart past the gap between sessions.
        /// </summary>
        private DateTime _sessionStart;
        private DateTime _sessionEnd;
        private DateTime _roundStart;
        private IParameterProvider _applicationParameterProvider;

        private const string FUNNEL_STEPS_PERSISTENCE_KEY = "FUNNEL_STEPS_PERSISTENCE_KEY";

        public void Init()
        {
            Unity3D.Init();
            
            // All three start equal, so the first OnSessionStart leaves _roundStart unchanged
            // unless OnSessionEnd has run since Init.
            _sessionStart = DateTime.UtcNow;
            _sessionEnd = DateTime.UtcNow;
            _roundStart = DateTime.UtcNow;
            
            Tracking.onSessionStart = (data) => false;
            Tracking.onSessionEnd = OnSessionEnd;

            Tracking.Environment = GetTrackingEnvironment();
            string globalTargetURL = "t.tracking.example/sca/w";
            Tracking.Init(globalTargetURL, null);
            DeviceInformation.Track();
            Tracking.roundTracker.StartLifecycle(Tracking.persistentDataPath);

            // Steps sent in earlier launches are loaded before loading_0 is tracked, so loading_0
            // goes out only on the first launch whose save succeeded.
            InitSentFunnelSteps();
            TrackFirstFunnelStep();
        }

        private static Environment GetTrackingEnvironment()
        {
            // Unknown values log an error and fall back to NotSet instead of throwing.
            switch (SbsEnvironment.CurrentEnvironment)
            {
                case SbsEnvironment.Environment.CI:
                    return Environment.CI;
                case SbsEnvironment.Environment.STAGING:
                    return Environment.Staging;
                case SbsEnvironment.Environment.PRODUCTION:
                    return Environment.Release;
                default:
                    SBDebug.LogError("Unsupported environment: " + SbsEnvironment.CurrentEnvironment);
                    return Environment.NotSet;
            }
        }

        public void OnApplicationIsReady(IParameterProvider provider)
        {
            _applicationParameterProvider = provider; 
            Tracking.AddParameterProvider(_applicationParameterProvider);
            Tracking.onSessionStart = OnSessionStart;
        }

        private bool OnSessionStart(Dictionary<string, object> data)
        {
            _sessionStart = Time.UtcNow();
            
            // Example: the round started at 09:55, the session ended at 10:00 and a new session
            // starts at 10:05. The end is later than the round start, so _roundStart moves forward
            // 5 minutes to 10:00, leaving the pause out.
            if (DateTime.Compare(_sessionEnd,_roundStart) > 0)
            {
                _roundStart = _roundStart.Add(Time.UtcNow().Subtract(_sessionEnd));
            }
            return true;
        }

        private void OnSessionEnd(Dictionary<string, object> data)
        {
            // Whole seconds, truncated by the int cast, so 90.7 s becomes 90. The value is written
            // into the dictionary the callback receives.
            var timeSpent = (int)Time.UtcNow().Subtract(_sessionStart).TotalSeconds;
            data[TrackingConstants.Session.DURATION] = timeSpent;
            _sessionEnd = Time.UtcNow();
        }

        public void AddAllParametersToExternalTrackingCall(Dictionary<string, object> data)
        {
            Tracking.baseParameters?.AddParametersTo(data);
            if (_applicationParameterProvider != null)
            {
                _applicationParameterProvider.AddParametersTo(data);
            }
        }

        /// <summary>
        /// Unregisters and forgets the provider. The session start callback set by
        /// OnApplicationIsReady stays in place.
        /// </summary>
        public void Reset()
        {
            if (_applicationParameterProvider != null)
            {
                Tracking.RemoveParameterProvider(_applicationParameterProvider);
            }
            _applicationParameterProvider = null;
        }

        public void TrackStartOfRound(int level, Dictionary<string, object> data = null)
        {
            data = data ?? new Dictionary<string, object>();

            // The level number is passed both as an int and as its string form. A null data
            // dictionary is replaced with an empty one.
            Coroutines.Start(Tracking.roundTracker.TrackStartOfRound(level, level.ToString(), data));
        }

        public void TrackEndOfRound(int level, RoundTracker.RoundOutcome outcome, Dictionary<string, object> data = null)
        {
            data = data ?? new Dictionary<string, object>();

            Coroutines.Start(Tracking.roundTracker.TrackEndOfRound(level, level.ToString(), 0, outcome, data));
        }

        public void TrackQuestConversation(Dictionary<string, object> data)
        {
            Tracking.Track(TrackingConstants.QuestConversation.TRACKING_CALL, data);
        }

        public void TrackDecoration(string slotId, string action, string decorationId = null)
        {
            var data = new Dictionary<string, object>
            {
                { TrackingConstants.Decoration.DECORATION_SLOT, slotId } ,
                { TrackingConstants.Decoration.ACTION, action },
            };
            // The object id is left out when null, as for the unlock and tap_new actions.
            if (decorationId != null)
            {
                data.Add(TrackingConstants.Decoration.DECORATION_ID, decorationId);
            }
            Tracking.Track(TrackingConstants.Decoration.TRACKING_CALL, data);
        }

        public void TrackGenericEvent(string type, Dictionary<string, object> data = null)
        {
            data = data ?? new Dictionary<string, object>();
            // The type is written into the caller's dictionary, overwriting any existing type key.
            data[TrackingConstants.GenericEvent.TYPE] = type;
            Tracking.Track(TrackingConstants.GenericEvent.TRACKING_CALL,data);
        }

        public void TrackBoost(Dictionary<string, object> data)
        {
            Tracking.Track(TrackingConstants.Boost.TRACKING_CALL,data);
        }

        public void TrackVideoAd(Dictionary<string, object> data)
        {
            Tracking.Track(TrackingConstants.VideoAds.TRACKING_CALL,data);
        }

        /// <summary>
        /// Wraps the list in a class because JsonUtility does not serialize a bare list at top
        /// level.
        /// </summary>
        [Serializable]
        private class SerializedFunnelSteps
        {
            public List<FunnelStep> steps = new List<FunnelStep>();
        }

        private SerializedFunnelSteps _sentFunnelSteps = new SerializedFunnelSteps();

        private void InitSentFunnelSteps()
        {
            // A missing or empty value keeps the empty list created at field initialization.
            string serializedFunnelSteps = PlayerPrefs.GetString(FUNNEL_STEPS_PERSISTENCE_KEY, null);

            if (!string.IsNullOrEmpty(serializedFunnelSteps))
            {
                _sentFunnelSteps = JsonUtility.FromJson<SerializedFunnelSteps>(serializedFunnelSteps);
            }
        }

        private void TrackFirstFunnelStep()
        {
            TrackFunnel(FunnelStep.loading_0);
        }

        public void TrackFunnel(FunnelStep step)
        {
            // A step already in the list is ignored, so each step is sent once per stored history.
            if (!_sentFunnelSteps.steps.Contains(step))
            {
                var data = new Dictionary<string, object>(StringComparer.Ordinal);
                data[TrackingConstants.Funnel.STEP_NUMBER] = (int) step;
                data[TrackingConstants.Funnel.STEP_DESCRIPTION] = step.ToString();

                Tracking.Track(TrackingConstants.Funnel.TRACKING_CALL, data);

                _sentFunnelSteps.steps.Add(step);

                // The whole list is serialized and written to disk at once with PlayerPrefs.Save,
                // rather than waiting for application quit.
                var serializedFunnelSteps = JsonUtility.ToJson(_sentFunnelSteps);
                PlayerPrefs.SetString(FUNNEL_STEPS_PERSISTENCE_KEY, serializedFunnelSteps);
                PlayerPrefs.Save();
            }
        }
    }
}
