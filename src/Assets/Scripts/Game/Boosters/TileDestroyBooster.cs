/*
 * On touch with the TileDestroy booster selected, the booster is spent on a destructable entity.
 * After tileDestroyDelay, every layer at that position is hit for its full hitpoints.
 */
using System;

namespace PuzzleCore
{
	public class TileDestroyBooster : BoosterFeature
	{
		protected override string Type { get { return BoosterType.TileDestroy; } }
		[Inject]
		HitEntity hitEntity;
		[Inject]
		Grid grid;

		public void OnTouch(IntVector2 position)
		{
			if (booster.selected)
			{
				var entity = hitEntity.GetEntityThatWouldBeHitAtPosition(position);
				if (entity != null && entity.destructable)
				{
					UseBooster(entity, animationConfig.tileDestroyDelay, () => {
						// Layers are processed from 3 down to 0. The loop stops at the first
						// hit-blocking entity that survives its hit, so the layers beneath it stay
						// untouched.
						for (int layer = 3; layer >= 0; --layer)
						{
							var hit = grid.GetEntityIfValid(layer, position);
							if (hit != null)
							{
								hitEntity.Hit(hit, hit.hitpoints);
								if (hit.hitBlocking && !hit.willBeDestroyed) break;
							}
						}
					});
				}
			}
		}
	}
}
