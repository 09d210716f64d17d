/*
 * Component with one flag telling whether the color remover is targetable.
 */
namespace PuzzleCore
{
    public struct ColorRemoverComponent
    {
        public bool targetable;
    }
}
