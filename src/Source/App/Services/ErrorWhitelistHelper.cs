/*
 * Decides whether a parsed exception is whitelisted by ErrorWhitelistConfig, taken from the app's
 * config service. The result is false when the app services, the config service or the config is
 * missing. Otherwise it is true if the class or message equals a listed entry exactly, or if the
 * stack trace contains any listed substring.
 */
using alsanor.switchcraft.application;

namespace alsanor.switchcraft
{
    public static class ErrorWhitelistHelper
    {
        public static bool IsErrorWhitelisted(SBParsedException exception)
        {
            var result = false;
            var app = ApplicationServicesHolder.FindInstance();
            if (app != null)
            {
                var configService = app.ConfigService;
                if (configService != null)
                {
                    var whitelistConfig = configService.GetConfig<ErrorWhitelistConfig>();
                    if (whitelistConfig != null)
                    {
                        result = IsErrorWhitelistedInternal(exception, whitelistConfig);
                    }
                }
            }
            
            return result;
        }

        static bool IsErrorWhitelistedInternal(SBParsedException exception, ErrorWhitelistConfig whitelistConfig)
        {
            // Checks run in this order and stop at the first match, so a class match skips the
            // message and stack trace checks.
            return IsAllowedErrorClass(exception.errorClass, whitelistConfig)
                   || IsAllowedErrorMessage(exception.errorMessage, whitelistConfig)
                   || IsAllowedStackTrace(exception.stackTrace, whitelistConfig);
        }
        
        static bool IsAllowedErrorClass(string errorClass, ErrorWhitelistConfig whitelistConfig)
        {
            foreach (var allowedErrorClass in whitelistConfig.allowedErrorClasses)
            {
                // Exact, case-sensitive comparison: "System.IOException" does not match a listed
                // "IOException".
                if (errorClass == allowedErrorClass) return true;
            }

            return false;
        }

        static bool IsAllowedErrorMessage(string errorMessage, ErrorWhitelistConfig whitelistConfig)
        {
            foreach (var allowedMessage in whitelistConfig.allowedErrorMessages)
            {
                if (errorMessage == allowedMessage) return true;
            }

            return false;
        }

        static bool IsAllowedStackTrace(string stackTrace, ErrorWhitelistConfig whitelistConfig)
        {
            foreach (var substring in whitelistConfig.allowedSubstringsInStacktrace)
            {
                // Substring match: a listed "Plugins/" whitelists any trace that mentions that
                // text anywhere.
                if (stackTrace.Contains(substring)) return true;
            }

            return false;
        }
    }
}
