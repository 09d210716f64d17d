/*
 * Saves and loads user progress in two places: a local storage object under the key user_progress
 * and a PlayerPrefs string used as a backup. Init must run before SaveProgress or LoadProgress,
 * because it creates the storage. Loading prefers the storage, falls back to the PlayerPrefs copy,
 * and creates new progress when neither yields data. The CI-only reset clears both copies.
 */
namespace alsanor.spiritbubbles.application
{
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;
	using alsanor.switchcraft.application;
	using UnityEngine;

	public class LocalUserDataService : ILocalUserDataService, IInjectable
	{
		private const string PLAYER_PREFS_PREFIX = "PPBACKUP_";

		[Inject]
		protected UserDataModel _userDataModel;

		[Inject]
		protected CommandFactory _commandFactory;

		ILocalStorage _localStore;

		bool _isSetup = false;

		public LocalUserDataService()
		{
		}

		public void Init()
		{
			// Repeated calls keep the first storage instance.
			if (!_isSetup)
			{
				_localStore = new SbsLocalStorage(false);
				_isSetup = true;
			}
		}

		public void SaveProgress()
		{

			if (_userDataModel.progress != null)
			{
				var localDataSerialized = _userDataModel.progress.ToFormatVersionedData();

				// A failed storage write is only logged, so the PlayerPrefs backup below is still
				// written.
				try
				{
					_localStore.Save("user_progress", localDataSerialized);
				}
				catch (System.Exception exception)
				{
					SBDebug.LogError(exception, "Error writing progress to SBSBasePathStorage");
				}

				PlayerPrefs.SetString(PLAYER_PREFS_PREFIX + "user_progress", FormatVersionedData.Serialize(localDataSerialized));
				PlayerPrefs.Save();
			}
			else
			{
				SBDebug.LogWarning("Trying to write null progress");
			}
		}

		public void LoadProgress()
		{
			IFormatVersionedData localDataFormatVersioned = null;

			try
			{
				localDataFormatVersioned = _localStore.Load("user_progress");
			}
			catch (System.Exception exception)
			{
				SBDebug.LogError(exception, "Error loading progress from SBSBasePathStorage");
			}

			if (localDataFormatVersioned == null || localDataFormatVersioned.Data == null)
			{
				// Passing null as the default lets a missing key reach the IsNullOrEmpty check as
				// null.
				string playerPrefsProgress = PlayerPrefs.GetString(PLAYER_PREFS_PREFIX + "user_progress", null);
				if (!string.IsNullOrEmpty(playerPrefsProgress))
				{
					localDataFormatVersioned = FormatVersionedData.Deserialize(playerPrefsProgress);
					SBDebug.LogWarning("Using PlayerPrefs backup for progress");
				}
			}

			// Checked again because the backup may be missing or may hold no data.
			if (localDataFormatVersioned == null || localDataFormatVersioned.Data == null)
			{
				// fetching failed: start with new user state
				_commandFactory.Get<CreateNewUserProgressCommand>().Execute();

			}
			else
			{
				_userDataModel.progress = UserProgress.FromFormatVersionedData(localDataFormatVersioned);
			}
		}

		/// <summary>
		/// Both helpers carry Conditional("CI"), so without the CI symbol their calls are dropped
		/// and this method does nothing.
		/// </summary>
		public void CI_Reset()
		{
			CI_ResetInternal();
			CI_DeletePlayerPrefsBackup();
		}

		[System.Diagnostics.Conditional("CI")]
		void CI_ResetInternal()
		{
			_localStore.Delete("user_progress");
		}

		[System.Diagnostics.Conditional("CI")]
		public static void CI_DeletePlayerPrefsBackup()
		{
			PlayerPrefs.DeleteKey(PLAYER_PREFS_PREFIX + "user_progress");
			PlayerPrefs.Save();
		}
	}
}
