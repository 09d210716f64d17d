/*
 * Reports an exception by sometimes uploading the current event stream, and always halts the round
 * and shows the error on an overlay. Uploads are throttled by a small history kept as JSON in
 * PlayerPrefs. Another upload needs more than 20 seconds since the last one, or more than 120
 * seconds if the stack trace matches the last uploaded one. The history is written only inside the
 * share callback, so a pending share does not block later attempts.
 */
using PuzzleCore;
using System;
using UnityEngine;
using Alsanor.Coroutines;

namespace alsanor.switchcraft.gameplay
{
    public class SwitchCraftEventStreamUploader : PuzzleCore.Feature
    {
        [Inject]
        private Round round;

        private const double MIN_DELAY_SECONDS = 20.0;
        private const double MIN_DELAY_SAME_STACKTRACE_SECONDS = 120.0;
        private const string PLAYER_PREFS_UPLOAD_HISTORY = "PLAYER_PREFS_UPLOAD_HISTORY";

        public SwitchCraftEventStreamUploader()
        {
        }

        public bool OnHandleException(Exception exception)
        {
            TryUploadEventStream(exception);
            // The round is stopped right after the share is started, without waiting for it to
            // complete.
            StopExecution(exception);
            return true;
        }

        private void TryUploadEventStream(Exception exception)
        {
            string historyJson = PlayerPrefs.GetString(PLAYER_PREFS_UPLOAD_HISTORY);
            // A fresh history has zero ticks, which is year 1, so the elapsed time passes both
            // limits on first use.
            UploadHistorySerialized history = JsonUtility.FromJson<UploadHistorySerialized>(historyJson) ?? new UploadHistorySerialized();
            double secondsSinceLastUpload = (DateTime.Now - new DateTime(history.lastUploadTimeTicks)).TotalSeconds;

            if (secondsSinceLastUpload > MIN_DELAY_SECONDS)
            {
                bool sameStackTrace = exception.StackTrace == history.lastUploadStackTrace;
                // Example: the same trace after 60 seconds is skipped, while a different trace
                // after 60 seconds uploads.
                if (!sameStackTrace || secondsSinceLastUpload > MIN_DELAY_SAME_STACKTRACE_SECONDS)
                {
                    Engine.instance.ShareCurrentStream().OnComplete<string>(url =>
                    {
                        string title = string.Format("[ERROR] {0} <UPLOADED>", exception.GetType().ToString());
                        string details = string.Format("{0}\n{1}\n{2}", exception.Message, url, exception.StackTrace);
                        ErrorService.Instance.LogError(title, details);

                        history.lastUploadStackTrace = exception.StackTrace;
                        // The time is taken when the share completes, not when the exception
                        // occurred.
                        history.lastUploadTimeTicks = DateTime.Now.Ticks;
                        PlayerPrefs.SetString(PLAYER_PREFS_UPLOAD_HISTORY, JsonUtility.ToJson(history));
                        PlayerPrefs.Save();
                    }).Start();
                }
            }
        }

        private void StopExecution(Exception exception)
        {
            round.active = false;
            ErrorOverlay.ShowException(new SBParsedException
            {
                errorClass = exception.GetType().ToString(),
                errorMessage = exception.Message,
                stackTrace = exception.StackTrace
            });
        }

        [Serializable]
        private class UploadHistorySerialized
        {
            public long lastUploadTimeTicks;
            public string lastUploadStackTrace;
        }
    }
}
