// Stand-in for the Adjust SDK for Unity (com.adjust.sdk), the attribution and event tracking SDK. Nothing is sent:
// the configuration it starts with and the session callback parameters are kept here.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment { Sandbox, Production }

    public enum AdjustLogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert, Suppress }

    public class AdjustConfig
    {
        public readonly AdjustEnvironment environment;

        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            this.environment = environment;
        }

        public void setAppSecret(long secretId, long info1, long info2, long info3, long info4) { }

        public void setLogLevel(AdjustLogLevel logLevel) { }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { }
    }

    public static class Adjust
    {
        public static AdjustConfig config;
        public static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();

        public static void start(AdjustConfig adjustConfig) => config = adjustConfig;

        public static void trackEvent(AdjustEvent adjustEvent) { }

        public static void addSessionCallbackParameter(string key, string value) => sessionCallbackParameters[key] = value;

        public static void addSessionPartnerParameter(string key, string value) { }
    }
}
