/*
 * Serializable set of update URLs per environment and platform, each empty by default. GetURL
 * picks the one for the running platform.
 */
using System;
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class UpdateURLs
    {
        public string ciAndroid = string.Empty;
        public string ciiOS = string.Empty;
        public string stagingAndroid = string.Empty;
        public string stagingiOS = string.Empty;
        public string productionAndroid = string.Empty;
        public string productioniOS = string.Empty;

        public string GetURL(SbsEnvironment.Environment environment)
        {
            switch (environment)
            {
                case SbsEnvironment.Environment.CI:
                    // Any platform other than Android gets the iOS field, including the editor and
                    // desktop.
                    return Application.platform == RuntimePlatform.Android ? ciAndroid : ciiOS;
                case SbsEnvironment.Environment.STAGING:
                    return Application.platform == RuntimePlatform.Android ? stagingAndroid : stagingiOS;
                case SbsEnvironment.Environment.PRODUCTION:
                    return Application.platform == RuntimePlatform.Android ? productionAndroid : productioniOS;
            }
            // Environments without a case reach this point, log an error naming the environment
            // and platform, and get an empty string.
            SBDebug.LogError("Trying to get an unsupported update URL", environment + " " + Application.platform);
            return string.Empty;
        }
    }
}
