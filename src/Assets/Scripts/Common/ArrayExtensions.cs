/*
 * Helpers for one-dimensional arrays (slicing, resizing into copies) and two-dimensional grids
 * indexed [x, y], where dimension 0 is x and dimension 1 is y. The grid helpers cover bounds
 * checks, shallow copies, counting and filtering, the eight neighbours of a cell, and extraction
 * of a single row or column.
 */
using System;
using System.Collections.Generic;

namespace PuzzleCore
{
	public static class ArrayExtensions
	{
		public static T[] SubArray<T>(this T[] array, int index, int length)
		{
			var result = new T[length];
			Array.Copy(array, index, result, 0, length);
			return result;
		}

		public static T[] CreateExpandedArray<T>(this T[] array, int length, T fill)
		{
			var result = new T[length];
			// A null source counts as empty and a longer source is cut off, so [a, b] with length
			// 4 and fill x gives [a, b, x, x].
			var count = array == null ? 0 : Math.Min(array.Length, length);
			for (var i = 0; i < length; i++) result[i] = i < count ? array[i] : fill;
			return result;
		}

		public static T[] CreateShrinkedArray<T>(this T[] array, int removeAmount)
		{
			// The result never goes below zero length: 5 elements with removeAmount 7 gives an
			// empty array.
			return array.SubArray(0, Math.Max(0, array.Length - removeAmount));
		}

		public static IEnumerable<T> Flatten<T>(this T[,] array)
		{
			// Iterating a [,] array visits elements with the last index varying fastest, so [0,0],
			// [0,1], … [1,0]; Find, Count and All share this order.
			foreach (var item in array) yield return item;
		}

		public static List<T> Find<T>(this T[,] array, Func<T, bool> predicate)
		{
			var result = new List<T>();
			foreach (var item in array)
				if (predicate(item)) result.Add(item);
			return result;
		}

		public static bool InBounds<T>(this T[,] array, int x, int y)
		{
			// Negative coordinates are rejected explicitly, so callers can probe neighbours of
			// edge cells without range errors.
			return x >= 0 && y >= 0 && x < array.GetLength(0) && y < array.GetLength(1);
		}

		public static bool InBounds<T>(this T[,] array, IntVector2 pos)
		{
			return array.InBounds(pos.x, pos.y);
		}

		public static T[,] Copy<T>(this T[,] array)
		{
			// Clone makes a shallow copy: reference-type elements are shared with the original
			// grid.
			return (T[,])array.Clone();
		}

		public static int Count<T>(this T[,] array, Func<T, bool> predicate)
		{
			var count = 0;
			foreach (var item in array)
				if (predicate(item)) count++;
			return count;
		}

		/// <summary>
		/// Returns true for an empty grid, because no element can fail the predicate.
		/// </summary>
		public static bool All<T>(this T[,] array, Func<T, bool> predicate)
		{
			foreach (var item in array)
				if (!predicate(item)) return false;
			return true;
		}

		/// <summary>The non-null elements of the 8 cells around the position.</summary>
		public static List<T> GetValidElementsAround<T>(this T[,] array, IntVector2 pos) where T : class
		{
			var result = new List<T>();
			// Scans the 3×3 block around pos, skipping the centre and out-of-bounds cells; a
			// corner cell yields at most 3 neighbours.
			for (var x = pos.x - 1; x <= pos.x + 1; x++)
				for (var y = pos.y - 1; y <= pos.y + 1; y++)
					if ((x != pos.x || y != pos.y) && array.InBounds(x, y) && array[x, y] != null)
						result.Add(array[x, y]);
			return result;
		}

		public static T[] SliceRow<T>(this T[,] array, int y)
		{
			// A y outside the grid returns an empty array instead of throwing, and SliceColumn
			// below does the same for x.
			if (y < 0 || y >= array.GetLength(1)) return new T[0];
			var result = new T[array.GetLength(0)];
			for (var x = 0; x < result.Length; x++) result[x] = array[x, y];
			return result;
		}

		public static T[] SliceColumn<T>(this T[,] array, int x)
		{
			if (x < 0 || x >= array.GetLength(0)) return new T[0];
			var result = new T[array.GetLength(1)];
			for (var y = 0; y < result.Length; y++) result[y] = array[x, y];
			return result;
		}
	}
}
