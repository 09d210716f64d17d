/*
 * Plays a colored burst when an entity is hit, choosing the color by the current sprite index.
 * When hitpoints reach zero on a destructable entity, it pops the entity larger and then destroys
 * it. SetHitpoints is empty, so hitpoints never change the sprite in this view.
 */
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	public class HitpointsWithColorsArrayView : SpriteView, IHitpointsView
	{
		[SerializeField]
		private Color32[] colors;

		[SerializeField]
		private FxParticleStartValues effectPrefab;

		public bool isDestroying { get; set; }

		public void SetHitpoints(int hitpoints)
		{
		}

		public void AnimateHitpoints(int index, bool destructable, Match match)
		{
			if (colors != null)
			{
				SpriteView component = GetComponent<SpriteView>();
				int currentSpriteIndex = component.GetCurrentSpriteIndex();
				// A sprite index with no matching color entry spawns no effect.
				if (currentSpriteIndex >= 0 && currentSpriteIndex < colors.Length)
				{
					CreateFx(colors[currentSpriteIndex]);
				}
			}
			if (index == 0 && destructable)
			{
				isDestroying = true;
				// This view scales up to 1.35 over 0.2 seconds before removal, where the other
				// hitpoint views shrink to zero.
				base.transform.DOScale(1.35f, 0.2f).SetEase(Ease.InQuad).OnComplete(delegate
				{
					Obj.Destroy(base.gameObject);
				});
			}
		}

		public GameObject CreateFx(Color32 color)
		{
			// With no particle prefab assigned, the board's named burst effect is used instead and
			// null is returned.
			if ((bool)effectPrefab)
			{
				GameObject gameObject = Obj.CreateGameObject(effectPrefab.gameObject, boardView, base.transform.localPosition);
				gameObject.GetComponent<FxParticleStartValues>().SetColor(color);
				return gameObject;
			}
			boardView.AddEffect("VFX_Fruitburst", base.transform.localPosition, color);
			return null;
		}
	}
}
