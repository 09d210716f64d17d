namespace PuzzleCore
{
	/// <summary>Locks the item under a cover in place (no swapping, falling, reshuffling or tapping) and unlocks it
	/// when the cover is gone. The item's own settings are kept in <see cref="Entity.lockedComponents"/>.</summary>
	public class CoverController : Controller
	{
		[Inject] private Grid grid;

		public void LockItemUnderCover(Entity cover)
		{
			var item = grid.GetItemIfValid(cover.gridPosition);
			if (item == null || item.lockedComponents != null)
			{
				return;
			}
			item.lockedComponents = new Entity
			{
				swappable = item.swappable,
				trickling = item.trickling,
				interactable = item.interactable,
				reshuffle = item.reshuffle
			};
			item.swappable = false;
			item.trickling = false;
			item.interactable = false;
			item.reshuffle.allowed = false;
		}

		public void UnlockItemUnderCover(Entity cover)
		{
			var item = grid.GetItemIfValid(cover.gridPosition);
			if (item == null || item.lockedComponents == null)
			{
				return;
			}
			var saved = item.lockedComponents;
			item.swappable = saved.swappable;
			item.trickling = saved.trickling;
			item.interactable = saved.interactable;
			item.reshuffle = saved.reshuffle;
			item.lockedComponents = null;
		}
	}
}
