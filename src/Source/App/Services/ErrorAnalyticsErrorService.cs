/*
 * Error service built on the error analytics SDK. Init configures it for the current environment
 * and registers two hooks. HandleException adds a breadcrumb and opens the error overlay for any
 * exception the whitelist config does not match. This object, as the parsed-exception updater,
 * adds tracking parameters and a whitelisted flag to each report's meta. The other methods pass
 * breadcrumbs, session start, backend IDs and log calls straight to the SDK. SBParsedException is
 * a plain copy of class, message and stack trace that the whitelist helper and overlay work on.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.ErrorAnalytics.Internal;

using alsanor.spiritbubbles;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft
{
    public class ErrorAnalyticsErrorService : IErrorService, IParsedExceptionUpdater
    {
        public void Init()
        {
            string currentId = SbsEnvironment.CurrentId;
            ErrorAnalytics.Init(currentId, 50, true);
            // Until Init runs, neither hook is registered, so exceptions open no overlay and
            // reports get no extra meta.
            ErrorAnalytics.SetExceptionCallback(HandleException);
            ErrorAnalytics.SetParsedExceptionUpdater(this);
            SBDebug.AddBreadcrumb("Error Analytics is set up, environment: " + currentId);
        }

        public void NotifySessionStart()
        {
            ErrorAnalytics.NotifyStart();
        }

        public void UpdateSbsInfo(string deviceId, string sbsUserId)
        {
            ErrorAnalytics.UpdateSbsInfo(deviceId, sbsUserId);
        }
        
        public void AddBreadcrumb(string breadcrumb)
        {
            ErrorAnalytics.AddBreadcrumb(breadcrumb);
        }

        public void LogWarning(string errorType, string message)
        {
            Log.Warning(errorType, message);
        }

        public void LogError(string errorType, string message)
        {
            Log.Error(errorType, message);
        }
        
        public void LogError(Exception exception, string message)
        {
            Log.Error(exception, message);
        }
 
        public void UpdateParsedException(ParsedException parsedException)
        {
            // Without app services or a tracking service, the report is left as it is, with no
            // whitelisted key.
            var app = ApplicationServicesHolder.FindInstance();
            if (app == null) return;
            
            var trackingService = app.TrackingService;
            if (trackingService == null) return;
            
            // Existing meta is reused and a new dictionary is made only when none exists, so the
            // tracking parameters always have somewhere to go.
            if (parsedException.meta == null) parsedException.meta = new Dictionary<string, object>();
            trackingService.AddAllParametersToExternalTrackingCall(parsedException.meta);

            // Stored as 1 or 0 and decided by the same helper HandleException uses, so the report
            // matches what the overlay did.
            bool isExceptionWhitelisted = IsExceptionWhitelisted(TransferParsedException(parsedException));
            parsedException.meta["whitelisted"] = isExceptionWhitelisted ? 1 : 0;
        }

        void HandleException(ParsedException exception)
        {
            var switchcraftParsedException = TransferParsedException(exception);
            var exceptionIsWhitelisted = IsExceptionWhitelisted(switchcraftParsedException);
            AddBreadcrumbForException(switchcraftParsedException, exceptionIsWhitelisted);
            // Whitelisted exceptions still get a breadcrumb but never open the overlay.
            if (!exceptionIsWhitelisted)
            {
                ErrorOverlay.ShowException(switchcraftParsedException);
            }
        }
        
        /// <summary>
        /// Copies only the three fields the whitelist and overlay read into the app's own type.
        /// </summary>
        static SBParsedException TransferParsedException(ParsedException exception)
        {
            return new SBParsedException
            {
                errorClass = exception.errorClass,
                errorMessage = exception.errorMessage,
                stackTrace = exception.stackTrace,
            };
        }

        bool IsExceptionWhitelisted(SBParsedException exception)
        {
            return ErrorWhitelistHelper.IsErrorWhitelisted(exception);
        }

        void AddBreadcrumbForException(SBParsedException exception, bool isWhitelisted)
        {
            var sb = new StringBuilder();
            sb.Append("ERR");
            if (isWhitelisted)
            {
                sb.Append("(white)");
            }

            sb.Append(" : ");
            sb.Append(exception.errorClass);
            // The message is cut to its first 40 characters. With isWhitelisted true, class
            // "IOException" and message "Disk full", the breadcrumb reads "ERR(white) :
            // IOExceptionDisk full".
            if (exception.errorMessage.Length > 40)
            {
                sb.Append(exception.errorMessage.Substring(0, 40));
            }
            else
            {
                sb.Append(exception.errorMessage);
            }

            SBDebug.AddBreadcrumb(sb.ToString());
        }
    }

    public class SBParsedException
    {
        public string errorClass;
        public string errorMessage;
        public string stackTrace;
    }
}
