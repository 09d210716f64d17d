/*
 * Tells whether an entity is a background field, counting a null entity as not one.
 */
namespace PuzzleCore
{
    public static class EntityBackgroundFieldExtensions
    {
        public static bool IsBackgroundField(this Entity e)
        {
            return e != null && e.type == EntityType.BackgroundField;
        }
    }
}
