/*
 * Gives the view and the game logic their own float and int Range helpers, drawing from
 * Engine.viewRandom and Engine.logicRandom respectively.
 */
using System;
using UnityEngine;
using System.Diagnostics;

namespace PuzzleCore
{
	public static class ViewRandom
	{
		// [min, max) means [0,1)
		public static float Range(float min, float max)
		{
			// NextDouble lies in [0,1), so Range(2, 4) with 0.5 gives 3 and never reaches max.
			return (float)(Math.Abs(Engine.viewRandom.NextDouble()) * (max - min)) + min;
		}

		// [min, max) means [0,max[
		public static int Range(int min, int max)
		{
			return Engine.viewRandom.Next(min, max);
		}
	}

	public static class LogicRandom
	{
		// [min, max) means [0,1)
		public static float Range(float min, float max)
		{
			return (float)(Math.Abs(Engine.logicRandom.NextDouble()) * (max - min)) + min;
		}

		// [min, max) means [0,max[
		public static int Range(int min, int max)
		{
			// Next excludes max, so Range(0, count) always yields a valid list index.
			return Engine.logicRandom.Next(min, max);
		}

		[Conditional("UNITY_EDITOR")]
		public static void Log(float value)
		{
		}
	}
}
