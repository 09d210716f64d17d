/*
 * Exposes a view's game object and a settable destroy permission for pooling. It can also destroy
 * itself after a delay through a coroutine.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
	public class PoolableView : MonoBehaviour, IPoolableView
	{
		public bool DestroyingAllowed { get; set; }

		public GameObject GameObject
		{
			get
			{
				return base.gameObject;
			}
		}

		public virtual void Clear()
		{
		}

		public void DestroyAfterTime(float delay)
		{
			StartCoroutine(DoDestroyAfterTime(delay));
		}

		private IEnumerator DoDestroyAfterTime(float delay)
		{
			// Waits in scaled game time. The coroutine stops if the object is deactivated first.
			yield return new WaitForSeconds(delay);
			Obj.Destroy(this);
		}

		public void OnDestroy()
		{
		}
	}
}
