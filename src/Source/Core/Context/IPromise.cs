/*
 * A started operation whose end can be checked through IsCompleted.
 */
namespace PuzzleCore
{
    public interface IPromise
    {
        bool IsCompleted { get; }
    }
}
