/*
 * On touch with the Cross booster selected, the booster is spent on a hittable entity. After
 * crossDelay, that entity becomes a horizontal and vertical line gem and fires.
 */
using System;
using UnityEngine;

namespace PuzzleCore
{
	public class CrossBooster : BoosterFeature
	{
		protected override string Type { get { return BoosterType.Cross; } }
		[Inject]
		HitEntity hitEntity;
		[Inject]
		LineGem lineGemFeature;

		public void OnTouch(IntVector2 position)
		{
			var entity = hitEntity.GetEntityThatWouldBeHitAtPosition(position);
			if (entity != null && booster.selected && entity.canBeHit)
			{
				// Both flags are set before Execute, so the entity clears its row and its column
				// together.
				UseBooster(entity, animationConfig.crossDelay, () => {
					entity.lineGem.horizontal = true;
					entity.lineGem.vertical = true;
					lineGemFeature.Execute(entity, default(HitContext));
				});
			}
		}
	}
}
