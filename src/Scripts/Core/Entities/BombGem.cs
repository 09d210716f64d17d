/*
 * Extension checks for entities of type BombGem, where active means not yet triggered, plus
 * serializable timing arrays for their animation.
 */
using UnityEngine;

namespace PuzzleCore
{
	public static class EntityBombGemExtensions
	{
		public static bool IsBombGem( this Entity e )
		{
			return e != null && e.type == "BombGem";
		}

		public static bool IsActiveBombGem( this Entity e )
		{
			return e.IsBombGem() && !e.triggered;
		}
	}

	[System.Serializable]
	public class BombGemAnimationConfig
	{
		public float[] hitDuration = new[] { 0.4f, 0.4f };
		public float[] triggerHitDelay = new[] { 0.1f, 0.25f, 0.4f };
	}
}
