/*
 * On touch with the TileHit booster selected, the booster is spent on a hittable entity. After
 * tileHitDelay, that position is hit.
 */
using System;

namespace PuzzleCore
{
	public class TileHitBooster : BoosterFeature
	{
		protected override string Type { get { return BoosterType.TileHit; } }
		[Inject]
		HitEntity hitEntity;
		[Inject]
		Grid grid;
        
		public void OnTouch(IntVector2 position)
		{
			if(booster.selected)
			{
				var entityToHit = hitEntity.GetEntityThatWouldBeHitAtPosition(position);
				if(entityToHit != null && entityToHit.canBeHit)
				{
					UseBooster(entityToHit, animationConfig.tileHitDelay, () => {
						// Neighbors are hit only when HitPosition returns true.
						if (hitEntity.HitPosition(entityToHit))
						{
							hitEntity.HitNeighbors(entityToHit);
						}
					});
				}
			}
		}
	}
}
