/*
 * Reset contract; Pool<T>.Release calls Clear on implementers before storing them.
 */
namespace PuzzleCore
{
    public interface IPoolable
    {
        void Clear();
    }
}
