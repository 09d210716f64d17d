/*
 * Shows an entity's remaining hitpoints by switching sprites and spawning effect prefabs on the
 * board. When hitpoints reach zero on a destructable entity, it shrinks the entity to nothing and
 * then destroys it. AnimateHitpoints runs the steps in order: sprite update, general effect,
 * per-index effect, then the destroy tween.
 */
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	public class HitpointsView : SpriteView, IHitpointsView
	{
		[SerializeField]
		private GameObject effectPrefab;

		[SerializeField]
		private GameObject[] effectOnSpriteChange;

		[SerializeField]
		private float destroyDelay;

		public bool isDestroying { get; set; }

		public virtual void SetHitpoints(int hitpoints)
		{
			if (sprites.Length > 0)
			{
				SetSprite(hitpoints);
			}
		}

		public virtual void AnimateHitpoints(int index, bool destructable, Match match)
		{
			SetHitpoints(index);
			CreateFx(effectPrefab);
			// effectOnSpriteChange is indexed by the new hitpoints value, and an index past its
			// end spawns nothing extra.
			if (effectOnSpriteChange != null && index < effectOnSpriteChange.Length)
			{
				CreateFx(effectOnSpriteChange[index]);
			}
			if (index == 0 && destructable)
			{
				// Set as soon as the shrink begins, not once the object is gone.
				isDestroying = true;
				base.transform.DOScale(0f, 0.4f).SetEase(Ease.InBack).OnComplete(delegate
				{
					Obj.Destroy(base.gameObject, destroyDelay);
				});
			}
		}

		public GameObject CreateFx(GameObject prefab)
		{
			// Stays null when no prefab is assigned.
			GameObject result = null;
			if (prefab != null)
			{
				result = Obj.CreateGameObject(prefab, boardView, base.transform.localPosition);
			}
			return result;
		}
	}
}
