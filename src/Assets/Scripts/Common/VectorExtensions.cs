/*
 * Converts Unity vectors to IntVector2 through IntVector2's explicit conversion operators.
 */
using UnityEngine;

namespace PuzzleCore
{
	public static class VectorExtensions
	{
		public static IntVector2 RoundToIntVector2(this Vector3 v)
		{
			return (IntVector2)v;
		}

		public static IntVector2 Round(this Vector2 v)
		{
			return (IntVector2)v;
		}
	}
}
