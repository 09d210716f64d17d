/*
 * Whether the event stream is being recorded or played back.
 */
namespace PuzzleCore
{
    public enum EventStreamAction
    {
        Record,
        Playback
    }
}
