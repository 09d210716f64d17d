// Stand-in for the maker's tracking library (Alsanor.Services.Tracking, .Parameters, .RoundTracker): events with
// their parameters, sessions (started and ended as the player leaves and comes back) and rounds. Nothing is
// sent: each event is kept in Tracking.events and appended, as the library queues it, to events.jsonl in
// Tracking.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Alsanor.Services.Tracking.Parameters;
using Newtonsoft.Json;
using UnityEngine;
using Time = Alsanor.Core.Utilities.Time;

namespace Alsanor.Services.Tracking.Parameters
{
    public enum Environment { NotSet, CI, Staging, Release }

    public interface IParameterProvider
    {
        void AddParametersTo(Dictionary<string, object> data);
    }
}

namespace Alsanor.Services.Tracking
{
    public sealed class TrackedEvent
    {
        public string call;
        public Dictionary<string, object> parameters;
    }

    public static class Tracking
    {
        public static readonly List<TrackedEvent> events = new List<TrackedEvent>();
        static readonly List<IParameterProvider> providers = new List<IParameterProvider>();

        public static Func<Dictionary<string, object>, bool> onSessionStart;
        public static Action<Dictionary<string, object>> onSessionEnd;
        public static Parameters.Environment Environment;
        public static string abTestGroups;
        public static string sbsUserId;
        public static int sessionNumber;
        public static IParameterProvider baseParameters;
        public static readonly RoundTracker.RoundTracker roundTracker = new RoundTracker.RoundTracker();

        public static string persistentDataPath => Path.Combine(Application.persistentDataPath, "Tracking");

        /// <summary>The install's tracking id.</summary>
        public static string Id => Core.DeviceInfo.InstallId(Path.Combine(persistentDataPath, "id"));

        public static void Init(string globalTargetURL, IParameterProvider gameParameters)
        {
            baseParameters = new BaseParameters();
            if (gameParameters != null) AddParameterProvider(gameParameters);
            StartSession();
        }

        public static void AddParameterProvider(IParameterProvider provider)
        {
            if (!providers.Contains(provider)) providers.Add(provider);
        }

        public static void RemoveParameterProvider(IParameterProvider provider) => providers.Remove(provider);

        public static void Track(string call, Dictionary<string, object> data)
        {
            var parameters = new Dictionary<string, object>(data);
            baseParameters?.AddParametersTo(parameters);
            foreach (var provider in providers.ToArray()) provider.AddParametersTo(parameters);
            var tracked = new TrackedEvent { call = call, parameters = parameters };
            events.Add(tracked);
            Directory.CreateDirectory(persistentDataPath);
            File.AppendAllText(Path.Combine(persistentDataPath, "events.jsonl"), JsonConvert.SerializeObject(tracked) + "\n");
        }

        internal static void StartSession()
        {
            sessionNumber++;
            var data = new Dictionary<string, object>();
            if (onSessionStart == null || onSessionStart(data)) Track("session_start", data);
        }

        internal static void EndSession()
        {
            var data = new Dictionary<string, object>();
            onSessionEnd?.Invoke(data);
            Track("session_end", data);
        }

        sealed class BaseParameters : IParameterProvider
        {
            public void AddParametersTo(Dictionary<string, object> data)
            {
                data["tracking_id"] = Id;
                data["environment"] = Environment.ToString();
                data["session"] = sessionNumber;
                data["sbs_user_id"] = sbsUserId;
                data["ab_groups"] = abTestGroups;
                data["time"] = Time.UtcNow().ToString("o");
            }
        }
    }

    /// <summary>The library's link to Unity: a session ends when the player leaves the app and starts again when
    /// the player comes back.</summary>
    public static class Unity3D
    {
        sealed class SessionListener : MonoBehaviour
        {
            void OnApplicationPause(bool paused)
            {
                if (paused) Tracking.EndSession();
                else Tracking.StartSession();
            }
        }

        static SessionListener listener;

        public static void Init()
        {
            if (listener) UnityEngine.Object.Destroy(listener.gameObject);
            var go = new GameObject("Tracking");
            UnityEngine.Object.DontDestroyOnLoad(go);
            listener = go.AddComponent<SessionListener>();
        }
    }

    public static class DeviceInformation
    {
        public static void Track() => Tracking.Track("device", new Dictionary<string, object>
        {
            { "model", SystemInfo.deviceModel },
            { "platform", Application.platform.ToString() },
            { "screen", Screen.width + "x" + Screen.height },
            { "dpi", Screen.dpi },
        });
    }
}

namespace Alsanor.Services.Tracking.RoundTracker
{
    public sealed class RoundData
    {
        public string roundId;
        public int level;
        public string levelName;
        public DateTime start;
    }

    /// <summary>Rounds from start to end. The running round is kept in a file, so that a round the app was closed
    /// in is tracked as quit when the next run starts.</summary>
    public class RoundTracker
    {
        public enum RoundOutcome { RoundWon, RoundLost, RoundQuitOrCanceled }

        RoundData round = new RoundData();
        string file;

        public RoundData GetRoundData() => round;

        public void StartLifecycle(string path)
        {
            file = Path.Combine(path, "round.json");
            if (!File.Exists(file)) return;
            round = JsonConvert.DeserializeObject<RoundData>(File.ReadAllText(file));
            End(round.level, round.levelName, 0, RoundOutcome.RoundQuitOrCanceled, new Dictionary<string, object>());
        }

        public System.Collections.IEnumerator TrackStartOfRound(int level, string levelName, Dictionary<string, object> data)
        {
            round = new RoundData { roundId = Guid.NewGuid().ToString("N"), level = level, levelName = levelName, start = Time.UtcNow() };
            if (file != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(round));
            }
            Tracking.Track("round_start", With(data, level, levelName));
            yield break;
        }

        public System.Collections.IEnumerator TrackEndOfRound(int level, string levelName, int score, RoundOutcome outcome, Dictionary<string, object> data)
        {
            End(level, levelName, score, outcome, data);
            yield break;
        }

        void End(int level, string levelName, int score, RoundOutcome outcome, Dictionary<string, object> data)
        {
            var parameters = With(data, level, levelName);
            parameters["score"] = score;
            parameters["outcome"] = outcome.ToString();
            parameters["duration"] = (int)(Time.UtcNow() - round.start).TotalSeconds;
            if (file != null) File.Delete(file);
            Tracking.Track("round_end", parameters);
        }

        Dictionary<string, object> With(Dictionary<string, object> data, int level, string levelName) =>
            new Dictionary<string, object>(data) { ["round_id"] = round.roundId, ["level"] = level, ["level_name"] = levelName };
    }
}
