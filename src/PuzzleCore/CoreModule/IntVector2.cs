/*
 * Integer 2-D grid coordinate with vector arithmetic, distance measures and conversion to and from
 * Unity vectors; equality compares both components, so it works as a dictionary key.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
    [Serializable]
    public struct IntVector2 : IEquatable<IntVector2>
    {
        public int x;
        public int y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static IntVector2 zero { get { return new IntVector2(0, 0); } }
        public static IntVector2 one { get { return new IntVector2(1, 1); } }
        public static IntVector2 up { get { return new IntVector2(0, 1); } }
        public static IntVector2 down { get { return new IntVector2(0, -1); } }
        public static IntVector2 left { get { return new IntVector2(-1, 0); } }
        public static IntVector2 right { get { return new IntVector2(1, 0); } }
        /// <summary>
        /// None is (-1,-1), unlike the struct's default value, which equals zero.
        /// </summary>
        public static IntVector2 none { get { return new IntVector2(-1, -1); } }

        public int this[int i]
        {
            // Index 0 is x, 1 is y; any other index throws.
            get { return i == 0 ? x : i == 1 ? y : throw new IndexOutOfRangeException("Invalid IntVector2 index " + i); }
            set { if (i == 0) x = value; else if (i == 1) y = value; else throw new IndexOutOfRangeException("Invalid IntVector2 index " + i); }
        }

        /// <summary>
        /// Euclidean length, e.g. (3,4) gives 5.
        /// </summary>
        public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

        /// <summary>
        /// Chebyshev distance, the larger axis difference, so diagonal steps count as one: (0,0) to
        /// (3,1) gives 3.
        /// </summary>
        public int CrudeDistance(IntVector2 other)
        {
            return Math.Max(Math.Abs(x - other.x), Math.Abs(y - other.y));
        }

        /// <summary>
        /// Sum of axis differences: (0,0) to (3,1) gives 4.
        /// </summary>
        public int ManhattanDistance(IntVector2 other)
        {
            return Math.Abs(x - other.x) + Math.Abs(y - other.y);
        }

        /// <summary>
        /// Rotates 90 degrees counterclockwise: (1,0) becomes (0,1).
        /// </summary>
        public IntVector2 GetOrthogonal()
        {
            return new IntVector2(-y, x);
        }

        public IntVector2 NewWithDeltaX(int dx)
        {
            return new IntVector2(x + dx, y);
        }

        public IntVector2 NewWithDeltaY(int dy)
        {
            return new IntVector2(x, y + dy);
        }

        public static IntVector2 operator +(IntVector2 a, IntVector2 b) { return new IntVector2(a.x + b.x, a.y + b.y); }
        public static IntVector2 operator -(IntVector2 a, IntVector2 b) { return new IntVector2(a.x - b.x, a.y - b.y); }
        public static IntVector2 operator -(IntVector2 a) { return new IntVector2(-a.x, -a.y); }
        public static IntVector2 operator *(IntVector2 a, int d) { return new IntVector2(a.x * d, a.y * d); }
        public static IntVector2 operator *(int d, IntVector2 a) { return new IntVector2(a.x * d, a.y * d); }
        /// <summary>
        /// Integer division truncates toward zero: (-3,5)/2 gives (-1,2).
        /// </summary>
        public static IntVector2 operator /(IntVector2 a, int d) { return new IntVector2(a.x / d, a.y / d); }
        /// <summary>
        /// Dot product: (1,2)*(3,4) gives 11.
        /// </summary>
        public static int operator *(IntVector2 a, IntVector2 b) { return a.x * b.x + a.y * b.y; }
        public static bool operator ==(IntVector2 a, IntVector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(IntVector2 a, IntVector2 b) { return !(a == b); }

        public static implicit operator Vector2(IntVector2 v) { return new Vector2(v.x, v.y); }
        /// <summary>
        /// Places the cell at z = 0.
        /// </summary>
        public static implicit operator Vector3(IntVector2 v) { return new Vector3(v.x, v.y, 0); }
        /// <summary>
        /// Each component goes through Mathf.RoundToInt, which rounds halves to the even integer,
        /// so 2.5 gives 2 and 3.5 gives 4; the Vector3 version ignores z.
        /// </summary>
        public static explicit operator IntVector2(Vector2 v) { return new IntVector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y)); }
        public static explicit operator IntVector2(Vector3 v) { return new IntVector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y)); }

        public bool Equals(IntVector2 other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is IntVector2 && Equals((IntVector2)obj); }
        /// <summary>
        /// Scaling x by 397 before the XOR separates swapped pairs: (1,0) hashes to 397 and (0,1)
        /// to 1.
        /// </summary>
        public override int GetHashCode() { return (x * 397) ^ y; }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
