/*
 * Extension methods for walking rectangular regions of a 2D grid in a chosen order, for scanning
 * from a cell toward a grid edge, for turning a grid into text, and for ending a path with a
 * separator. The public Iterate picks one of eight nested-loop orders from a main and a secondary
 * direction and passes each (x, y, direction) to a callback. The TricklingArea overload first
 * resolves the direction and an optionally trimmed bound, then uses that dispatcher. SearchTowards
 * walks one row or column until the callback yields a value.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Alsanor.Coroutines;

namespace PuzzleCore
{
    public static class PuzzleCoreExtensions
    {
        /// <summary>
        /// Any direction outside the four cases falls through to Down. For Down and Up, a secondary
        /// direction other than Right gives the Left order; for Right and Left, anything other than
        /// Up gives the Down order. The result is true if the callback returned true for at least
        /// one cell.
        /// </summary>
        public static bool Iterate<T>(this T[,] array, Direction dir, Direction secondaryDir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            switch (dir)
            {
                default:
                case Direction.Down:
                    {
                        if (secondaryDir == Direction.Right)
                        {
                            hadValue = array.IterateDownRight(dir, bound, func);
                        }
                        else
                        {
                            hadValue = array.IterateDownLeft(dir, bound, func);
                        }
                        break;
                    }
                case Direction.Right:
                    {
                        if (secondaryDir == Direction.Up)
                        {
                            hadValue = array.IterateRightUp(dir, bound, func);
                        }
                        else
                        {
                            hadValue = array.IterateRightDown(dir, bound, func);
                        }
                        break;
                    }
                case Direction.Up:
                    {
                        if (secondaryDir == Direction.Right)
                        {
                            hadValue = array.IterateUpRight(dir, bound, func);
                        }
                        else
                        {
                            hadValue = array.IterateUpLeft(dir, bound, func);
                        }
                        break;
                    }
                case Direction.Left:
                    {
                        if (secondaryDir == Direction.Up)
                        {
                            hadValue = array.IterateLeftUp(dir, bound, func);
                        }
                        else
                        {
                            hadValue = array.IterateLeftDown(dir, bound, func);
                        }
                        break;
                    }
            }
            return hadValue;
        }

        static bool IterateDownRight<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            // Every one of the eight helpers visits every cell of the bound, with both min and max
            // inclusive, and takes coordinates only from the bound, never from the array's own
            // lengths. Calling func before OR-ing the result keeps the short-circuit from skipping
            // later callbacks once one has returned true.
            var hadValue = false;
            // Columns go outward and rows sit inside them, both ascending. For a bound of
            // (0,0)-(1,1) the visiting order is (0,0), (0,1), (1,0), (1,1).
            for (var x = bound.min.x; x <= bound.max.x; x++)
            {
                for (var y = bound.min.y; y <= bound.max.y; y++)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateDownLeft<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Same row order as IterateDownRight, but columns run from max.x down to min.x.
            for (var x = bound.max.x; x >= bound.min.x; x--)
            {
                for (var y = bound.min.y; y <= bound.max.y; y++)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateRightUp<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Rows are the outer loop, ascending in y, and each row is scanned from max.x down to
            // min.x.
            for (var y = bound.min.y; y <= bound.max.y; y++)
            {
                for (var x = bound.max.x; x >= bound.min.x; x--)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateRightDown<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Both loops descend, so the first cell visited is (max.x, max.y).
            for (var y = bound.max.y; y >= bound.min.y; y--)
            {
                for (var x = bound.max.x; x >= bound.min.x; x--)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateUpRight<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Columns ascend, and each column is scanned from max.y down to min.y.
            for (var x = bound.min.x; x <= bound.max.x; x++)
            {
                for (var y = bound.max.y; y >= bound.min.y; y--)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateUpLeft<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Both loops descend with columns outside, so for (0,0)-(1,1) the order is (1,1),
            // (1,0), (0,1), (0,0).
            for (var x = bound.max.x; x >= bound.min.x; x--)
            {
                for (var y = bound.max.y; y >= bound.min.y; y--)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateLeftUp<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Rows ascend and each row is scanned from min.x up to max.x, giving ordinary reading
            // order from the bottom row.
            for (var y = bound.min.y; y <= bound.max.y; y++)
            {
                for (var x = bound.min.x; x <= bound.max.x; x++)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        static bool IterateLeftDown<T>(this T[,] array, Direction dir, IntBound bound, Func<int, int, Direction, bool> func)
        {
            var hadValue = false;
            // Rows descend from max.y, and each row is scanned left to right.
            for (var y = bound.max.y; y >= bound.min.y; y--)
            {
                for (var x = bound.min.x; x <= bound.max.x; x++)
                {
                    var result = func(x, y, dir);
                    hadValue = hadValue || result;
                }
            }
            return hadValue;
        }

        public static bool Iterate<T>(this T[,] array, TricklingArea area, bool useSecondaryDirection, bool reverse, bool skipFirstLine, Func<int, int, Direction, bool> func)
        {
            // With reverse set, the area's reverse direction drives both the trimming below and
            // the traversal order.
            var dir = reverse ? area.reverseDirection : area.direction;
            var bound = area.bound;
            // Trimming moves bound.max for Up and Right and bound.min for Down and Left by the
            // direction's vector. That is the edge where each of those traversals starts its inner
            // loop, for example max.y for Up, whose rows are scanned downward. For directions
            // outside these four, the bound is used unchanged.
            if (skipFirstLine)
            {
                if (dir == Direction.Up)
                {
                    bound.max -= dir.DirToVector2();
                }
                else if (dir == Direction.Down)
                {
                    bound.min -= dir.DirToVector2();
                }
                else if (dir == Direction.Right)
                {
                    bound.max -= dir.DirToVector2();
                }
                else if (dir == Direction.Left)
                {
                    bound.min -= dir.DirToVector2();
                }
            }
            // The secondary direction comes from the area, and the flag is handed through
            // unchanged.
            return array.Iterate(dir, area.GetSecondaryDirection(useSecondaryDirection), bound, func);
        }

        public static R SearchTowards<T, R>(this T[,] array, int fromX, int fromY, Direction dir, Func<int, int, Direction, OptionalResult<R>> func, R defaultValue)
        {
            // Each branch starts at the given cell, includes it, and stops at the first callback
            // result that has a value. If no cell yields one, the branch returns defaultValue.
            switch (dir)
            {
                case Direction.Down:
                    return array.SearchTowardsDown(fromX, fromY, dir, func, defaultValue);
                case Direction.Up:
                    return array.SearchTowardsUp(fromX, fromY, dir, func, defaultValue);
                case Direction.Right:
                    return array.SearchTowardsRight(fromX, fromY, dir, func, defaultValue);
                case Direction.Left:
                    return array.SearchTowardsLeft(fromX, fromY, dir, func, defaultValue);
                // An unrecognised direction logs a warning and returns default(R), not the
                // defaultValue argument.
                default:
                    Log.Warning("Invalid search direction " + dir);
                    break;
            }
            return default(R);
        }

        static R SearchTowardsDown<T, R>(this T[,] array, int x, int fromY, Direction dir, Func<int, int, Direction, OptionalResult<R>> func, R defaultValue)
        {
            // The scan runs down to row 0 inclusive. For example, fromY = 2 visits y = 2, 1, 0 at
            // the fixed x.
            for (var y = fromY; y > -1; y--)
            {
                var result = func(x, y, dir);
                if (result.HasValue)
                    return result.Value;
            }
            return defaultValue;
        }

        static R SearchTowardsUp<T, R>(this T[,] array, int x, int fromY, Direction dir, Func<int, int, Direction, OptionalResult<R>> func, R defaultValue)
        {
            // The upper limit is the array's length in its second dimension, so the scan ends at
            // row ySize - 1.
            var ySize = array.GetLength(1);
            for (var y = fromY; y < ySize; y++)
            {
                var result = func(x, y, dir);
                if (result.HasValue)
                    return result.Value;
            }
            return defaultValue;
        }

        static R SearchTowardsLeft<T, R>(this T[,] array, int fromX, int y, Direction dir, Func<int, int, Direction, OptionalResult<R>> func, R defaultValue)
        {
            // The scan runs leftward to column 0 inclusive while y stays fixed.
            for (var x = fromX; x > -1; x--)
            {
                var result = func(x, y, dir);
                if (result.HasValue)
                    return result.Value;
            }
            return defaultValue;
        }

        static R SearchTowardsRight<T, R>(this T[,] array, int fromX, int y, Direction dir, Func<int, int, Direction, OptionalResult<R>> func, R defaultValue)
        {
            // Column count comes from dimension 0, matching the [x, y] indexing used throughout.
            var xSize = array.GetLength(0);
            for (var x = fromX; x < xSize; x++)
            {
                var result = func(x, y, dir);
                if (result.HasValue)
                    return result.Value;
            }
            return defaultValue;
        }

        /// Returns 2d-array in a pretty cheap way - using '|' as separator and implying that column (low values are on left side) and
        /// row (low values are on bottom side)
        public static string PrettyPrint<T>(this T[,] array)
        {
            var result = new StringBuilder();

            var xSize = array.GetLength(0);
            var ySize = array.GetLength(1);
            // Rows are written from the highest y down, so y = 0 appears as the last line and the
            // output reads like a grid with its origin at the bottom left.
            for (var y = ySize - 1; y > -1; y--)
            {
                for (var x = 0; x < xSize; x++)
                {
                    // An Entity cell prints its definition followed by its color as an integer.
                    // Any other non-null cell prints ToString(), and a null cell prints "□".
                    var entity = array[x, y] as Entity;
                    if (entity != null)
                    {
                        var e = array[x, y] as Entity;
                        result.Append(e != null ? e.definition + ((int)e.color).ToString() : "□");
                    }
                    else
                    {
                        result.Append(array[x, y] != null ? array[x, y].ToString() : "□");
                    }
                    // The separator goes only between cells, so a row of 3 reads "a | b | c" with
                    // no trailing bar.
                    if (x < xSize - 1)
                    {
                        result.Append(" | ");
                    }
                }

                // A newline is put only between rows, and the single newline after the loop ends
                // the text. A 2x2 grid therefore gives two lines, each ending in "\n".
                if (y > 0)
                {
                    result.Append("\n");
                }
            }
            result.Append("\n");
            return result.ToString();
        }

        public static string EnsureTrailingDirectorySeparatorChar(this string path, char separator)
        {
            // The Length check comes first, so an empty string is not indexed and instead becomes
            // just the separator. A path that already ends with the separator is returned as it
            // is, for example "dir/" stays "dir/" while "dir" becomes "dir/".
            if (path.Length == 0 || path [path.Length - 1] != separator)
            {
                path += separator;
            }

            return path;
        }
    }
}
