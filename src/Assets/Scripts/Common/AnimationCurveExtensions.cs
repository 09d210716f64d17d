using UnityEngine;

namespace PuzzleCore
{
	public static class AnimationCurveExtensions
	{
		/// <summary>The time of the curve's last key.</summary>
		public static float GetTotalTime(this AnimationCurve curve)
		{
			var keys = curve.keys;
			return keys.Length > 0 ? keys[keys.Length - 1].time : 0f;
		}
	}
}
