/*
 * Runs a coroutine that polls a progress delegate once per frame. It stops when the delegate
 * reports at least 1 or when the timeout passes, whichever comes first.
 */
namespace alsanor.switchcraft
{
	using System.Collections;
	using alsanor.spiritbubbles.foundation;
	using UnityEngine;

	public class WaitWhileLoadingCommand : BaseAsyncCommand
	{
		public delegate float OperationProgressDelegate();

		public Coroutine ExecuteAsync(float timeout, OperationProgressDelegate progressDelegate)
		{
			return StartCoroutine(Run(timeout, progressDelegate));
		}

		IEnumerator Run(float timeout, OperationProgressDelegate progressDelegate)
		{
			// Real time is used, so the timeout keeps running when Time.timeScale is zero.
			float startTime = Time.realtimeSinceStartup;

			float progress = progressDelegate();
			while (progress < 1f && Time.realtimeSinceStartup < startTime + timeout) {
				yield return null;
				progress = progressDelegate();
			}
		}
	}
}
