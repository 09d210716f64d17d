/*
 * Synchronizes user data with the remote service. It starts a fetch when the server has unmerged
 * data and waits up to three seconds for it. It then switches to the pending data, saving locally
 * if that succeeded, and finally writes to the server.
 */
namespace alsanor.switchcraft.application
{
	using System.Collections;
	using System.Collections.Generic;

	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.application;
	using alsanor.spiritbubbles.foundation;
	using alsanor.switchcraft;

	public class SyncUserDataCommand : AsyncCommand
	{
		const float WAIT_IF_UNMERGED_BUCKET_TIMEOUT = 3f;

		[Inject]
		protected RemoteUserDataService _remoteUserDataService;

		protected override IEnumerator Run()
		{
			bool startDueToUnmergedProgress = _remoteUserDataService.FetchIfServerHasUnmergedData();

			// With no unmerged data the timeout stays zero, so the wait below ends after its first
			// progress check.
			float waitTimeout = 0.0f;
			if (startDueToUnmergedProgress) {
				waitTimeout = WAIT_IF_UNMERGED_BUCKET_TIMEOUT;
			}

			yield return _commandFactory.Get<WaitWhileLoadingCommand>().ExecuteAsync(waitTimeout, () => {
				return (_remoteUserDataService.IsFetching()) ? 0.0f : 1.0f;
			});

			bool didSwitchProgress = _remoteUserDataService.SwitchToPendingData();
			if (didSwitchProgress) {
				_commandFactory.Get<SaveUserDataCommand>().Execute();
			}

			_remoteUserDataService.WriteDataToServer();

			yield return null;
		}
	}
}
