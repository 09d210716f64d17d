/*
 * Plays the blocked-swap animation on an interactive, swappable entity that has a view. A variant
 * named for the direction toward the refused cell is used when the view has it, otherwise the
 * plain animation.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class ShowSwapNotPossible : Feature
	{
		public void OnShowEntityIsNotSwappableTo(Entity entity, IntVector2 to)
		{
			if(entity.canInteract && entity.swappable && entity.view != null)
			{
				var animation = Animations.SwapBlocked + "_" + GetDirection(entity.gridPosition, to);
				if(!entity.view.HasAnimation(animation))
				{
					animation = Animations.SwapBlocked;
				}
				entity.view.PlayAnimation(animation, true);
			}
		}

		/// <summary>
		/// For example, from (2,3) to (3,3) the result is "1,0", giving the name SwapBlocked +
		/// "_1,0".
		/// </summary>
		private string GetDirection(IntVector2 pos, IntVector2 to)
		{
			var direction = to - pos;
			return direction.x + "," + direction.y;
		}
	}
}
