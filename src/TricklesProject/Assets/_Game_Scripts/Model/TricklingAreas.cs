/*
 * Holds the board's trickling areas; MakeDefault builds a single area covering a whole board of
 * the given size, flowing Down, with Up as its reverse.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class TricklingAreas : Model
    {
        public TricklingArea[] areas;

        public static TricklingAreas MakeDefault(IntVector2 size)
        {
            return new TricklingAreas()
            {
                areas = new TricklingArea[]
                {
                    new TricklingArea()
                    {
                        // The bounds are inclusive grid indices: a size of 8 by 9 gives a min of
                        // 0,0 and a max of 7,8.
                        bound = new IntBound()
                        {
                            min = new IntVector2(0, 0),
                            max = new IntVector2(size.x-1, size.y-1)
                        },
                        direction = Direction.Down,
                        reverseDirection = Direction.Up
                    }
                }
            };
        }
    }
}
