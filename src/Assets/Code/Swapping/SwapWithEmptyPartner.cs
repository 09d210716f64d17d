/*
 * Allows a swap only into an empty partner slot, by an idle, interactive, swappable entity, onto
 * an absent or non-blocking field.
 */
namespace PuzzleCore
{
	public class SwapWithEmptyPartner : Feature
	{
		[Default(false)]
		public bool OnCheckForValidSwap(Entity a, Entity b, Entity targetField)
		{
			return a != null && a.canInteract && a.swappable && !a.move.active && (targetField == null || !targetField.blocking) && b == null;
		}
	}
}
