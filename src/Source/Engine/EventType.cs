namespace PuzzleCore
{
    /// <summary>The kind of an input event in the event stream (4 bits of the event header).</summary>
    public enum EventType
    {
        Touch = 0
    }
}
