namespace PuzzleCore
{
	public partial class MergerViewController
	{
		/// <summary>When a match that creates a super gem hits one of its gems, that gem's view slides into the
		/// super gem's cell and vanishes there; returns whether it did.</summary>
		public bool MergeIfPossible(Entity e, Match match)
		{
			if (match == null || !match.showMergeAnimation || match.activeEntity == null || e == match.activeEntity
				|| !match.entities.Contains(e) || e.view == null)
			{
				return false;
			}
			var view = e.view;
			view.MoveView(match.activeEntity.gridPosition, hitAnimationConfig.supergemMergeDuration);
			view.StartEngineCoroutine(DestroyAfter(view, hitAnimationConfig.supergemMergeDuration));
			return true;
		}

		static System.Collections.IEnumerator DestroyAfter(EntityView view, float delay)
		{
			yield return new UnityEngine.WaitForSeconds(delay);
			view.Destroy();
		}
	}
}
