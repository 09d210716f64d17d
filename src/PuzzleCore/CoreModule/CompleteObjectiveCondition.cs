/*
 * Three conditions for completing an objective: Destroy, DontDestroy or Manual.
 */
namespace PuzzleCore
{
    public enum CompleteObjectiveCondition
    {
        Destroy,
        DontDestroy,
        Manual
    }
}
