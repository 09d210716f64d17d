/*
 * Recycles lists: Create reuses the last released list or, when none is stored, makes a new one;
 * Release clears a list and stores it.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
	class ListPool<T>
	{
		static List<List<T>> items = new List<List<T>>();

		public ListPool()
		{
		}

		public static List<T> Create()
		{
			Pools.Register(items);
			return items.PopLast() ?? new List<T>();
		}

		public static void Release(List<T> item)
		{
			item.Clear();
			items.Add(item);
		}
	}
}
