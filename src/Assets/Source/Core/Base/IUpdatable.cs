/*
 * Contract for objects that expose a parameterless Update method.
 */
namespace PuzzleCore
{
    public interface IUpdatable
    {
        void Update();
    }
}
