/*
 * Contract for error reporting: setup, session start, identifier updates, breadcrumbs, and
 * warnings or errors given either as a type and message or as an exception.
 */
using System;

namespace alsanor.switchcraft
{
    public interface IErrorService
    {
        void Init();
        void NotifySessionStart();
        void UpdateSbsInfo(string deviceId, string sbsUserId);
        void AddBreadcrumb(string breadcrumb);
        void LogWarning(string errorType, string message);
        void LogError(string errorType, string message);
        void LogError(Exception exception, string message);
    }
}
