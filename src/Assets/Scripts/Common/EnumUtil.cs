/*
 * Parses enum names regardless of case; one overload throws on an unknown name, the other returns
 * the fallback.
 */
using System;

namespace PuzzleCore
{
	public static class EnumUtil
	{
		public static T Parse<T>(string value) where T : struct
		{
			return (T)Enum.Parse(typeof(T), value, true);
		}

		public static T Parse<T>(string value, T fallback) where T : struct
		{
			T result;
			return Enum.TryParse(value, true, out result) ? result : fallback;
		}
	}
}
