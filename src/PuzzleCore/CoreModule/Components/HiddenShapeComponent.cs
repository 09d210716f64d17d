/*
 * Hidden shape id, counted as a shape by the background field check only when positive, plus a
 * random-position flag.
 */
namespace PuzzleCore
{
    public struct HiddenShapeComponent
    {
        public int id;
        public bool randomPosition;
    }
}
