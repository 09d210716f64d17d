/*
 * Plays a particle effect chosen by the entity's effect index. On the first Animate after each
 * enable, the matching prefab is instantiated under this object; every Animate then plays the
 * current instance.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class FxSpawnerEffect : MonoBehaviour
	{
		private ParticleSystem effectInstance;

		public ParticleSystem[] effects;

		private bool initialized;

		private void Awake()
		{
			Injector.Inject(this);
		}

		public void OnEnable()
		{
			// Each enable makes the next Animate run Init again and may create a new instance.
			initialized = false;
		}

		public void Animate()
		{
			if (!initialized)
			{
				Init();
				initialized = true;
			}
			if ((bool)effectInstance)
			{
				effectInstance.Play(true);
			}
		}

		private void Init()
		{
			// Needs an EntityView on the same object.
			EntityView entityView = GetComponent<EntityView>();
			Entity entity = entityView.entity;
			int effectIndex = entity.effectIndex;
			// An out-of-range index or an empty slot creates nothing and leaves effectInstance as
			// it was.
			if (effectIndex >= 0 && effectIndex < effects.Length && (bool)effects[effectIndex])
			{
				effectInstance = Obj.Create(effects[effectIndex], base.gameObject, Vector3.zero, effects[effectIndex].transform.localRotation);
			}
		}
	}
}
