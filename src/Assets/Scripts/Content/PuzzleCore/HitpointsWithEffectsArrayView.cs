/*
 * Sets the sprite to the new hitpoints value, then spawns the effect prefab that matches the
 * sprite index now shown. A destructable entity at zero hitpoints is shrunk and then destroyed.
 */
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	public class HitpointsWithEffectsArrayView : SpriteView, IHitpointsView
	{
		public GameObject[] effectPrefabs;

		public bool isDestroying { get; set; }

		public virtual void SetHitpoints(int hitpoints)
		{
			if (sprites.Length > 0)
			{
				SetSprite(hitpoints);
			}
		}

		public void AnimateHitpoints(int index, bool destructable, Match match)
		{
			// The sprite is set first, so the effect lookup below reads the updated sprite index.
			SetHitpoints(index);
			if (effectPrefabs != null)
			{
				SpriteView component = GetComponent<SpriteView>();
				int currentSpriteIndex = component.GetCurrentSpriteIndex();
				// An out-of-range index or a null array slot spawns nothing.
				if (currentSpriteIndex >= 0 && currentSpriteIndex < effectPrefabs.Length)
				{
					GameObject gameObject = effectPrefabs[currentSpriteIndex];
					if (gameObject != null)
					{
						Obj.CreateGameObject(gameObject, boardView, base.transform.localPosition);
					}
				}
			}
			if (index == 0 && destructable)
			{
				isDestroying = true;
				base.transform.DOScale(0f, 0.4f).OnComplete(delegate
				{
					Obj.Destroy(base.gameObject);
				});
			}
		}
	}
}
