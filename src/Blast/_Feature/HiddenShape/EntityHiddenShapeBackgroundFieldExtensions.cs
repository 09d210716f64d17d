/*
 * True for a background field entity whose hidden shape id is positive.
 */
namespace PuzzleCore {
    public static class EntityHiddenShapeBackgroundFieldExtensions {
        public static bool IsBackgroundFieldWithHiddenShape(this Entity e) {
            return e.IsBackgroundField() && e.hiddenShape.id > 0;
        }
    }
}
