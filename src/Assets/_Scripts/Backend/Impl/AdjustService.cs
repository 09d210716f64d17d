/*
 * Starts the Adjust SDK and sends its events, remembering which event tokens were already sent.
 * Init attaches the device id as session parameters, picks the production environment or else
 * sandbox, starts the SDK and loads the persisted list of sent tokens from PlayerPrefs. Track
 * consults and extends that list and saves it back as JSON.
 */
using System;
using System.Collections.Generic;
using com.adjust.sdk;
using UnityEngine;
using Alsanor.Core;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class AdjustService : MonoBehaviour, IAdjustService
    {
        private const string ADJUST_EVENTS_PERSISTENCE_KEY = "ADJUST_EVENTS_PERSISTENCE_KEY";

        [Serializable]
        private class SerializedEvents
        {
            public List<string> events = new List<string>();
        }

        public static class Constants
        {
            public const string BEAT_LEVEL_1 = "8tb9pa";

            public const string BEAT_LEVEL_3 = "q8u388";

            public const string BEAT_LEVEL_5 = "n8t4i7";

            public const string BEAT_LEVEL_10 = "z7zbsg";

            public const string BEAT_LEVEL_20 = "qvz4cr";

            public const string START_CHAPTER_2 = "m75w9f";
        }

        /// <summary>
        /// InitSentEvents replaces this list wholesale, so Init should run before Track; otherwise
        /// Track works on an empty list and its save overwrites the stored one.
        /// </summary>
        private SerializedEvents _sentEvents = new SerializedEvents();

        public void Init()
        {
            string mid = DeviceInfo.DeviceId.uniqueIdentifier;
            Adjust.addSessionCallbackParameter("mid", mid);
            Adjust.addSessionPartnerParameter("mid", mid);

            AdjustEnvironment environment = (SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.PRODUCTION) ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox;
            AdjustConfig adjustConfig = new AdjustConfig("ADJUST_APP_TOKEN", environment, true);
            adjustConfig.setAppSecret(0, 0, 0, 0, 0);

            adjustConfig.setLogLevel(AdjustLogLevel.Suppress);
            Adjust.start(adjustConfig);

            InitSentEvents();
        }

        private void InitSentEvents()
        {
            string json = PlayerPrefs.GetString(ADJUST_EVENTS_PERSISTENCE_KEY, null);
            if(!String.IsNullOrEmpty(json))
            {
                _sentEvents = JsonUtility.FromJson<SerializedEvents>(json);
            }
        }

        public void Track(string eventToken, bool trackOnce)
        {
            // With trackOnce false the event is always sent. With it true, a token already in the
            // list is skipped, so tracking the same token twice with trackOnce sends it only the
            // first time.
            bool shouldTrack = !trackOnce || !_sentEvents.events.Contains(eventToken);

            if(shouldTrack)
            {
                Adjust.trackEvent(new AdjustEvent(eventToken));

                // The list holds each token at most once, whichever trackOnce value first sent it.
                if(!_sentEvents.events.Contains(eventToken))
                {
                    _sentEvents.events.Add(eventToken);
                    string json = JsonUtility.ToJson(_sentEvents);
                    PlayerPrefs.SetString(ADJUST_EVENTS_PERSISTENCE_KEY, json);
                    PlayerPrefs.Save();
                }
            }
        }
    }
}
