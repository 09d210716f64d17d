/*
 * Adapts the shared user progress to a generic remote data service under the user_progress bucket:
 * the hooks check, read and replace the model's progress and convert it to and from versioned data
 * via UserProgress. Both merge handlers decode the two sides, keep the one Merge picks and
 * re-encode it.
 */
namespace alsanor.spiritbubbles.application
{
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;
	using alsanor.switchcraft.application;

	public class RemoteUserDataService : RemoteDataService<UserProgress>, IInjectable
	{
		[Inject]
		protected UserDataModel _userDataModel;

		public RemoteUserDataService()
		{
		}

		protected override string SbsBucketName { get { return "user_progress"; } }

		/// <summary>
		/// Checks only that a progress object is present, not that it holds anything beyond
		/// defaults.
		/// </summary>
		protected override bool HasLocalData()
		{
			return _userDataModel.progress != null;
		}

		/// <summary>
		/// Replaces the whole shared progress object; anything still holding the old reference
		/// keeps seeing the old data.
		/// </summary>
		protected override void SetLocalData(UserProgress localData)
		{
			_userDataModel.progress = localData;
		}

		protected override IFormatVersionedData GetLocalData()
		{
			return _userDataModel.progress.ToFormatVersionedData();
		}

		protected override bool IsDataNewerThanSupported(IFormatVersionedData sbsData)
		{
			return UserProgress.IsFormatVersionedDataNewerThanSupported(sbsData);
		}

		protected override UserProgress DataFromFormatVersionedData(IFormatVersionedData sbsData)
		{
			return UserProgress.FromFormatVersionedData(sbsData);
		}

		/// <summary>
		/// Handler for Fetch response. Unfinished design as the current game doesn't have the need for it yet.
		/// </summary>
		protected override IFormatVersionedData MergeLocalDataWithPendingServerData(IFormatVersionedData myData, IFormatVersionedData serverData)
		{
			// Server data in a newer format can't be decoded here, so the local data is kept as
			// is.
			if (IsDataNewerThanSupported(serverData)) {
				return myData;
			}

			UserProgress localUserProgress = UserProgress.FromFormatVersionedData(myData);
			UserProgress remoteUserProgress = UserProgress.FromFormatVersionedData(serverData);
			UserProgress mergedUserProgress = UserProgress.Merge(localUserProgress, remoteUserProgress);

			return mergedUserProgress.ToFormatVersionedData();
		}

		/// <summary>
		/// Handler for Write response. Unfinished design as the current game doesn't have the need for it yet.
		/// </summary>
		protected override IFormatVersionedData WriteDataMergeHandler(IFormatVersionedData myData, IFormatVersionedData serverData)
		{
			// Here the newer server data wins instead, and the local copy is not decoded.
			if (IsDataNewerThanSupported(serverData)) {
				return serverData;
			}

			UserProgress localUserProgress = UserProgress.FromFormatVersionedData(myData);
			UserProgress remoteUserProgress = UserProgress.FromFormatVersionedData(serverData);
			UserProgress mergedUserProgress = UserProgress.Merge(localUserProgress, remoteUserProgress);

			// Set only on the mergeable path, not when newer server data is returned above.
			_doesServerHaveUnmergedData = true;

			return mergedUserProgress.ToFormatVersionedData();
		}
	}
}
