/*
 * On touch with the Rainbow booster selected, the booster is spent on a matchable or Rainbow
 * entity. After rainbowDelay, a Rainbow item is created at that spot and a swap is triggered from
 * it.
 */
using System;

namespace PuzzleCore
{
	public class RainbowBooster : BoosterFeature
	{
		protected override string Type { get { return BoosterType.Rainbow; } }
		[Inject]
		HitEntity hitEntity;
		[Inject]
		Pool pool;

		public void OnTouch(IntVector2 position)
		{
			var entity = hitEntity.GetEntityThatWouldBeHitAtPosition(position);
			if (entity != null && booster.selected)
			{
				// Only matchable items or existing Rainbows qualify; other entities leave the
				// booster unspent.
				if(entity.canMatch || entity.type == "Rainbow")
				{
					UseBooster(entity, animationConfig.rainbowDelay, () => {
						// The new entity copies the target's position and move target, and records
						// the target's grid cell as its swap origin.
						var rainbowEntity = pool.CreateEntity();
						rainbowEntity.position = entity.position;
						rainbowEntity.move.target = entity.move.target;
						rainbowEntity.layer = Layer.Item;
						rainbowEntity.type = "Rainbow";
						rainbowEntity.hitable = true;
						rainbowEntity.destructable = false;
						rainbowEntity.swap.from = entity.gridPosition;
						HitContext context = new HitContext { triggeredBy = rainbowEntity };
						// The context names the new Rainbow as the trigger, so hits it causes are
						// attributed to it.
						events.Trigger(rainbowEntity, TriggerType.Swap, ref context);
					});
				}
			}
		}
	}
}
