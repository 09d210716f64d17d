/*
 * A null field counts as non-blocking; otherwise the field's own blocking flag decides.
 */
namespace PuzzleCore
{
    public static class EntityTricklingExtensions
    {
        public static bool IsBlocking(this Entity field)
        {
            return field != null && field.blocking;
        }
    }
}
