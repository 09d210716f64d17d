/*
 * Trigger kinds; Swapping and Destroy alias Swap and Destroyed, sharing their values.
 */
namespace PuzzleCore
{
    public enum TriggerType
    {
        Swap,
        Swapping = Swap,
        Tap,
        Hitpoint,
        Destroyed,
        Destroy = Destroyed
    }
}
