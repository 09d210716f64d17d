/*
 * Sends rainbow particles from a source entity to each target that has a view, starting each
 * flight a fixed step later than the one before. Each particle object is removed a fixed time
 * after its own start. The method returns the summed stagger.
 */
using DG.Tweening;
using UnityEngine;

namespace PuzzleCore
{
	public class FxSimpleRainbow : View, IFxRainbowEffect
	{
		private const float DELAY_PER_COLOR = 0.15f;

		private const float ADDITIONAL_DELAY_BEFORE_TRIGGERING_EXPLOSION = 1f;

		private const float MOVE_PARTICLES_TO_GEM_DURATION = 0.3f;

		private const float DELAY_FOR_REMOVING_PARTICLES_AFTER_EXPLOSION_TRIGGERED = 1.2f;

		[SerializeField]
		private GameObject rainbowParticlesPrefab;

		public float AnimateRainbow(Entity e, Entity[] targets, Color color)
		{
			// The stagger starts at zero, so the first target's particles move at once.
			float delay = 0f;
			foreach (Entity entity in targets)
			{
				if (!(entity.view == null))
				{
					// The particles are spawned under the target's view at the offset e.position -
					// entity.position, which puts them at the source. Tweening the local position
					// to zero then flies them onto the target.
					GameObject view = Obj.CreateGameObject(rainbowParticlesPrefab, entity.view.gameObject, e.position - entity.position);
					view.transform.DOLocalMove(Vector3.zero, MOVE_PARTICLES_TO_GEM_DURATION).SetDelay(delay);
					entity.After(delay + DELAY_FOR_REMOVING_PARTICLES_AFTER_EXPLOSION_TRIGGERED, delegate
					{
						Obj.Destroy(view);
					});
					// Targets without a view are skipped and add no delay, so three targets with
					// views return 0.45.
					delay += DELAY_PER_COLOR;
				}
			}
			return delay;
		}
	}
}
