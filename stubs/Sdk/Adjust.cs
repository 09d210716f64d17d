// Stand-in for the Adjust SDK for Unity (com.adjust.sdk), the attribution and event tracking SDK. Nothing is sent:
// the configuration it starts with, the session parameters and the tracked events are kept here.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        public readonly string appToken;
        public readonly AdjustEnvironment environment;
        public readonly bool allowSuppressLogLevel;
        public AdjustLogLevel logLevel = AdjustLogLevel.Info;
        public long[] appSecret;

        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            this.appToken = appToken;
            this.environment = environment;
            this.allowSuppressLogLevel = allowSuppressLogLevel;
        }

        public void setAppSecret(long secretId, long info1, long info2, long info3, long info4) =>
            appSecret = new[] { secretId, info1, info2, info3, info4 };

        public void setLogLevel(AdjustLogLevel logLevel) => this.logLevel = logLevel;
    }

    public class AdjustEvent
    {
        public readonly string eventToken;
        public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
    }

    public static class Adjust
    {
        public static AdjustConfig config;
        public static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> sessionPartnerParameters = new Dictionary<string, string>();
        public static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();

        public static void start(AdjustConfig adjustConfig) => config = adjustConfig;

        public static void trackEvent(AdjustEvent adjustEvent) => trackedEvents.Add(adjustEvent);

        public static void addSessionCallbackParameter(string key, string value) => sessionCallbackParameters[key] = value;

        public static void addSessionPartnerParameter(string key, string value) => sessionPartnerParameters[key] = value;
    }
}
