/*
 * Stops new particles on every listed system, waits a configurable delay, then destroys the
 * object. Enabling the object turns emission on again for all listed systems.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
	public class FxStopParticleSystemAndDestroy : MonoBehaviour
	{
		[SerializeField]
		private ParticleSystem[] particleSystems;

		[SerializeField]
		private float delay = 1f;

		public void Deactivate()
		{
			// The coroutine goes through StartEngineCoroutine rather than this component.
			this.StartEngineCoroutine(TurningOff());
		}

		private IEnumerator TurningOff()
		{
			int l = particleSystems.Length;
			for (int i = 0; i < l; i++)
			{
				ParticleSystem.EmissionModule emission = particleSystems[i].emission;
				// Only emission is switched off, so particles already alive keep playing until the
				// object is destroyed delay seconds later.
				emission.enabled = false;
			}
			yield return new WaitForSeconds(delay);
			Obj.Destroy(base.gameObject);
		}

		private void OnEnable()
		{
			foreach (ParticleSystem particleSystem in particleSystems)
			{
				ParticleSystem.EmissionModule emission = particleSystem.emission;
				emission.enabled = true;
			}
		}
	}
}
