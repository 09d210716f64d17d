/*
 * Helpers for lists and sequences: set-like adds, popping from either end or at random, random
 * picks with optional filters, in-place shuffling, sums, and min/max selection by key. Every
 * random choice goes through LogicRandom.Range, so results follow that generator's sequence.
 * Methods that take an element out of an empty list return default(T), which cannot be told apart
 * from a stored default value.
 */
using System;
using System.Collections.Generic;

namespace PuzzleCore
{
	public static class ListExtensions
	{
		/// <summary>
		/// Returns whether the item was added; the Contains check is a linear scan, so duplicates
		/// are never added.
		/// </summary>
		public static bool Ensure<T>(this List<T> list, T item)
		{
			if (list.Contains(item)) return false;
			list.Add(item);
			return true;
		}

		/// <summary>
		/// Only pads the list with new instances and never shrinks a longer list.
		/// </summary>
		public static void EnsureAmount<T>(this List<T> list, int amount) where T : new()
		{
			while (list.Count < amount) list.Add(new T());
		}

		public static T PopFirst<T>(this List<T> list)
		{
			if (list.Count == 0) return default(T);
			var item = list[0];
			// RemoveAt(0) shifts every remaining element, so each pop costs time proportional to
			// the list length.
			list.RemoveAt(0);
			return item;
		}

		public static T PopLast<T>(this List<T> list)
		{
			if (list.Count == 0) return default(T);
			var item = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return item;
		}

		public static T PopRandom<T>(this List<T> list)
		{
			if (list.Count == 0) return default(T);
			var index = LogicRandom.Range(0, list.Count);
			var item = list[index];
			list.RemoveAt(index);
			return item;
		}

		public static T Random<T>(this IList<T> list)
		{
			return list.Count == 0 ? default(T) : list[LogicRandom.Range(0, list.Count)];
		}

		public static T Random<T>(this IList<T> list, Func<T, bool> filter)
		{
			// The filter is called twice per element, once to count and once to pick, so it must
			// give the same answer both times.
			var matching = 0;
			for (var i = 0; i < list.Count; i++)
				if (filter(list[i])) matching++;
			if (matching == 0) return default(T);
			// Picks the pick-th match: with matches at indices 1, 4 and 6 and pick = 2, the
			// counter drops 2→1→0 and index 6 is returned.
			var pick = LogicRandom.Range(0, matching);
			for (var i = 0; i < list.Count; i++)
				if (filter(list[i]) && pick-- == 0) return list[i];
			return default(T);
		}

		/// <summary>Up to <paramref name="amount"/> (-1: all) elements matching the filter, in random order.</summary>
		public static IEnumerable<T> Random<T>(this IList<T> list, Func<T, bool> filter, int amount)
		{
			var matching = new List<T>();
			for (var i = 0; i < list.Count; i++)
				if (filter(list[i])) matching.Add(list[i]);
			matching.Shuffle();
			// Any negative amount keeps all matches, and a larger amount than the number of
			// matches keeps them all as well.
			if (amount >= 0 && matching.Count > amount) matching.RemoveRange(amount, matching.Count - amount);
			return matching;
		}

		public static List<T> Shuffle<T>(this List<T> list)
		{
			// Fisher–Yates shuffle: each position from the end swaps with a position at or before
			// it. The list is changed in place and also returned.
			for (var i = list.Count - 1; i > 0; i--)
				list.SwitchPlaces(i, LogicRandom.Range(0, i + 1));
			return list;
		}

		public static void SwitchPlaces<T>(this IList<T> list, int a, int b)
		{
			var item = list[a];
			list[a] = list[b];
			list[b] = item;
		}

		public static int SumBy<T>(this IEnumerable<T> items, Func<T, int> value)
		{
			var sum = 0;
			foreach (var item in items) sum += value(item);
			return sum;
		}

		public static float SumBy<T>(this IEnumerable<T> items, Func<T, float> value)
		{
			var sum = 0f;
			foreach (var item in items) sum += value(item);
			return sum;
		}

		public static int MaxIndex<T>(this IList<T> list) where T : IComparable<T>
		{
			var index = -1;
			for (var i = 0; i < list.Count; i++)
				if (index == -1 || list[i].CompareTo(list[index]) > 0) index = i;
			return index;
		}

		public static void SetEntriesToDefault<T>(this IList<T> list)
		{
			for (var i = 0; i < list.Count; i++) list[i] = default(T);
		}

		public static bool IsNullOrEmptyCollection<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}

		public static List<T> Clone<T>(this IEnumerable<T> items)
		{
			return new List<T>(items);
		}

		public static T ElementAtOrLast<T>(this IList<T> list, int index)
		{
			// An index past the end falls back to the last element, so the list must not be empty.
			return index < list.Count ? list[index] : list[list.Count - 1];
		}

		public static IEnumerable<T> ToEnumerable<T>(this T item)
		{
			yield return item;
		}

		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items) action(item);
		}

		public static T MinBy<T>(this IEnumerable<T> items, Func<T, float> key)
		{
			return items.MinBy(key, a => 0f);
		}

		public static T MinBy<T>(this IEnumerable<T> items, Func<T, float> key, Func<T, float> secondKey)
		{
			var best = default(T);
			var bestKey = float.MaxValue;
			var bestSecond = float.MaxValue;
			var first = true;
			foreach (var item in items)
			{
				var k = key(item);
				var s = secondKey(item);
				// Ties on the first key go to the smaller second key, and a full tie keeps the
				// earlier item. An empty sequence returns default(T).
				if (first || k < bestKey || (k == bestKey && s < bestSecond))
				{
					best = item;
					bestKey = k;
					bestSecond = s;
					first = false;
				}
			}
			return best;
		}

		public static T MaxBy<T>(this IEnumerable<T> items, Func<T, float> key)
		{
			// Negating the key turns the minimum search into a maximum search; ties keep the
			// earliest item.
			return items.MinBy(a => -key(a));
		}
	}
}
