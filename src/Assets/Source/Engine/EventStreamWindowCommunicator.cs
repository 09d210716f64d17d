/*
 * Holds a static restart-request callback beside a restart method and a play-mode handler whose
 * bodies are empty.
 */
using System;

namespace PuzzleCore
{
    public class EventStreamWindowCommunicator
    {
        public static Action onRestartRequested;

        public static void Restart()
        {
        }

        static void OnPlayModeChangedPlayback()
        {
           
        }
    }

}
