/*
 * Static logging front end that forwards info, warning, error and exception messages to an Events
 * instance, which is fetched from Injector on first use and cached in a static field. Dispose
 * drops the cached instance, so the next call fetches it again.
 */
using System;

namespace PuzzleCore
{
    public static class Log
    {
        /// <summary>
        /// Null until the first log call and again after Dispose; each public method fetches it
        /// before use.
        /// </summary>
        private static Events events;

        public static void Info(string message)
        {
            if (events == null)
            {
                events = Injector.Get<Events>();
            }

            events.LogInfo(message);
        }

        public static void InfoFormat(string message, params object[] args)
        {
            // The message is formatted before Info is reached, so a format string with more
            // placeholders than args throws FormatException here.
            Info(string.Format(message, args));
        }

        public static void Error(string message)
        {
            if (events == null)
            {
                events = Injector.Get<Events>();
            }

            events.LogError(message);
        }

        public static void ErrorFormat(string message, params object[] args)
        {
            Error(string.Format(message, args));
        }

        public static void Warning(string message)
        {
            if (events == null)
            {
                events = Injector.Get<Events>();
            }

            events.LogWarning(message);
        }

        public static void WarningFormat(string message, params object[] args)
        {
            Warning(string.Format(message, args));
        }

        public static void Exception(Exception exception)
        {
            // The exception text and its stack trace are logged as an error first, and only then
            // is the exception passed to HandleException.
            Error(exception + "\n" + exception.StackTrace);
            if (events == null)
            {
                events = Injector.Get<Events>();
            }

            events.HandleException(exception);
        }

        public static void Dispose()
        {
            events = null;
        }
    }
}
