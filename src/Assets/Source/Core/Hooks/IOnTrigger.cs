/*
 * A hook called with an entity and its trigger type; returns a flag.
 */
namespace PuzzleCore
{
    public interface IOnTrigger
    {
        bool OnTrigger(Entity triggered, TriggerType trigger);
    }
}
