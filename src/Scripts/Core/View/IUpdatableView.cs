/*
 * A view with an update callback, OnUpdate, taking no arguments.
 */
namespace PuzzleCore
{
    public interface IUpdatableView
    {
        void OnUpdate();
    }
}
