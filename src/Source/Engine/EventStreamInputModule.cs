using UnityEngine.EventSystems;

namespace PuzzleCore
{
    /// <summary>The input module on the Engine: UI input during a round comes through the event stream
    /// (<see cref="TouchInput"/>), so it sends no pointer events of its own.</summary>
    public class EventStreamInputModule : BaseInputModule
    {
        public override void Process()
        {
        }
    }
}
