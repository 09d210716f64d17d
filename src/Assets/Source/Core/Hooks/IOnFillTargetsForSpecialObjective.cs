/*
 * Hook filling removal targets for an objective; it returns a bool.
 */
namespace PuzzleCore
{
    public interface IOnFillTargetsForSpecialObjective
    {
        bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective);
    }
}
