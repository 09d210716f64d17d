/*
 * Cells are indexed [x, y] with width as the first dimension. A default-constructed matrix has no
 * array: it reports unset and size zero, enumerates nothing and ignores Clear, but its indexers
 * throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PuzzleCore
{
    /// <summary>A view of a 2-D array as a value: it shares the array (no copy) and converts to and from it.</summary>
    public struct Matrix<T> : IEnumerable<T>
    {
        /// <summary>
        /// Pairs a cell value with its index for EntryAndIndex.
        /// </summary>
        public struct Entry
        {
            public T value;
            public IntVector2 index;
        }

        readonly T[,] values;

        public Matrix(int width, int height)
        {
            values = new T[width, height];
        }

        public Matrix(T[,] values)
        {
            this.values = values;
        }

        /// <summary>
        /// False for default(Matrix&lt;T&gt;), whose array is null.
        /// </summary>
        public bool isSet
        {
            get { return values != null; }
        }

        public IntVector2 size
        {
            // A null array gives (0,0), which makes both enumerations yield nothing.
            get { return values == null ? IntVector2.zero : new IntVector2(values.GetLength(0), values.GetLength(1)); }
        }

        public T this[int x, int y]
        {
            // No null or bounds check: out-of-range indices throw the array's
            // IndexOutOfRangeException.
            get { return values[x, y]; }
            set { values[x, y] = value; }
        }

        public T this[IntVector2 position]
        {
            get { return values[position.x, position.y]; }
            set { values[position.x, position.y] = value; }
        }

        public void Clear()
        {
            if (values != null)
            {
                // Resets every cell to default(T) in place, visible through every holder of the
                // array.
                Array.Clear(values, 0, values.Length);
            }
        }

        public IEnumerable<Entry> EntryAndIndex
        {
            get
            {
                var size = this.size;
                // Order is x outer, y inner: a 2x2 matrix yields (0,0), (0,1), (1,0), (1,1).
                for (var x = 0; x < size.x; x++)
                    for (var y = 0; y < size.y; y++)
                        yield return new Entry { value = values[x, y], index = new IntVector2(x, y) };
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            var size = this.size;
            for (var x = 0; x < size.x; x++)
                for (var y = 0; y < size.y; y++)
                    yield return values[x, y];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the same array, so writes through either side show in both.
        /// </summary>
        public static implicit operator T[,](Matrix<T> matrix)
        {
            return matrix.values;
        }

        public static implicit operator Matrix<T>(T[,] values)
        {
            return new Matrix<T>(values);
        }
    }
}
