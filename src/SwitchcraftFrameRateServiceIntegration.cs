/*
 * Holds at most one high-frame-rate token from FrameRateService. The token is pushed when a level
 * starts or when Update sees the board unsettled, and popped when the level ends or after the
 * settle wait runs out. Update checks state only once every UPDATE_INTERVAL seconds of real time.
 * OnEntitiesSettled arms the countdown that Update measures against
 * WAIT_TIME_AFTER_ENTITIES_SETTLED.
 */
using PuzzleCore;
using UnityEngine;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.gameplay
{
	/// <summary>
	/// Switchcraft FPS service integration.
	/// Requests a high frame rate while the board is moving
	/// and releases it a second after the entities have settled.
	/// To save the battery.
	/// </summary>
	public class SwitchcraftFrameRateServiceIntegration : Feature, IUpdatable
	{
		[Inject]
		private PuzzleCore.Core core;

		private const float UPDATE_INTERVAL = 0.1f;
		private const float WAIT_TIME_AFTER_ENTITIES_SETTLED = 1f;

		/// <summary>
		/// Null means no request is held. A push happens only while this is null, so repeated
		/// requests never stack.
		/// </summary>
		private FrameRateToken highFrameRateToken = null;

		float updateIntervalStartTime;
		float timeEntitiesSettled;
		bool isWaitingAfterEntitiesSettled = false;

		public SwitchcraftFrameRateServiceIntegration() : base()
		{
		}

		public void OnStartLevel()
		{
			SetHighFrameRateRequest(true);
			updateIntervalStartTime = Time.realtimeSinceStartup;
		}

		public void OnLevelEnded()
		{
			ClearHighFrameRateRequest();
		}

		public void OnEntitiesSettled()
		{
			isWaitingAfterEntitiesSettled = true;
			timeEntitiesSettled = Time.realtimeSinceStartup;
		}

		public void Update()
		{
			// Real time is used, so the checks ignore Time.timeScale.
			float time = Time.realtimeSinceStartup;
			float timePassedSinceLastIntervalEnd = time - updateIntervalStartTime;

			if (timePassedSinceLastIntervalEnd > UPDATE_INTERVAL)
			{
				// Board movement cancels any pending settle countdown and asks for the high rate
				// again.
				if (!core.EntitiesSettled)
				{
					isWaitingAfterEntitiesSettled = false;
					SetHighFrameRateRequest(true);
				}
				else if (isWaitingAfterEntitiesSettled)
				{
					float timePassedSinceEntitiesSettled = time - timeEntitiesSettled;
					// Example: if entities settle at 10.0 s, a check at 10.95 s keeps the high
					// rate, and the first check after 11.0 s releases it.
					if (timePassedSinceEntitiesSettled > WAIT_TIME_AFTER_ENTITIES_SETTLED)
					{
						isWaitingAfterEntitiesSettled = false;
						SetHighFrameRateRequest(false);
					}
				}

				updateIntervalStartTime = time;
			}
		}

		private void SetHighFrameRateRequest(bool shouldBeHighFrameRate)
		{
			if (shouldBeHighFrameRate)
			{
				if (highFrameRateToken == null && FrameRateService.Instance != null)
				{
					highFrameRateToken = FrameRateService.Instance.PushRequestHighFrameRate();
				}
			}
			else
			{
				ClearHighFrameRateRequest();
			}
		}

		private void ClearHighFrameRateRequest()
		{
			if (highFrameRateToken != null && FrameRateService.Instance != null)
			{
				FrameRateService.Instance.PopRequestHighFrameRate(highFrameRateToken);
				highFrameRateToken = null;
			}
		}
	}
}
