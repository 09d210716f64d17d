/*
 * Keeps the battery-friendly mode flag and the per-reason notification opt-outs in one object,
 * serialized with JsonUtility under a single PlayerPrefs key. Init must run first, because it
 * loads the object that every getter and setter reads. Each setter writes the whole object back
 * and calls PlayerPrefs.Save at once, so a change is flushed without waiting for the app to quit.
 */
using System;
using System.Collections.Generic;

namespace alsanor.switchcraft.application {
	// UserSettingsService implements the IUserSettingsService interface
	// with UnityEngine.PlayerPrefs conversion.
	public class UserSettingsService :
	IUserSettingsService {
		#region IUserSettingsService implementation

		private UserSettingsSerialized _userSettings;
		private const string PLAYER_PREFS_USER_SETTINGS = "PLAYER_PREFS_USER_SETTINGS";
		#endregion

		[Serializable]
		public class UserSettingsSerialized {
			public bool isInBatteryFriendlyMode;
			/// <summary>
			/// Keys are NotificationReason names produced by ToString, compared ordinally.
			/// GetNotificationOptOutFor returns false for a reason that has no entry.
			/// </summary>
			public Dictionary<string, bool> notificationOptOuts = new Dictionary<string, bool>(StringComparer.Ordinal);
		}

		public void Init() {
			Load();
		}

		public bool GetNotificationOptOutFor(NotificationReason reason) {
			var strReason = reason.ToString();
			if (_userSettings.notificationOptOuts.ContainsKey(strReason)) {
				return _userSettings.notificationOptOuts[strReason];
			}
			return false;
		}

		public void SetNotificationOptOutFor(NotificationReason reason, bool status) {
			var strReason = reason.ToString();
			_userSettings.notificationOptOuts[strReason] = status;
			Save();
		}

		public bool IsInBatteryFriendlyMode {
			get { return _userSettings.isInBatteryFriendlyMode;}
			set { 
				_userSettings.isInBatteryFriendlyMode = value;
				Save();
			}
		}

		/// <summary>
		/// This public entry point exists in every build. The call inside it is removed unless the
		/// CI symbol is defined, so outside CI a reset does nothing.
		/// </summary>
		public void CI_Reset() {
			CI_ResetInternal();
		}

		[System.Diagnostics.Conditional("CI")]
		private void CI_ResetInternal() {
			_userSettings = new UserSettingsSerialized();
			Save();
		}

		private void Load() {
			string strJson = UnityEngine.PlayerPrefs.GetString(PLAYER_PREFS_USER_SETTINGS);
			_userSettings =
				UnityEngine.JsonUtility.FromJson<UserSettingsSerialized>(strJson);
			// If FromJson yields null, a fresh default object replaces it, so the getters and
			// setters never read through null.
			if (_userSettings == null) {
				_userSettings = new UserSettingsSerialized();
			}
		}

		private void Save() {
			if (_userSettings != null) {
				var strResult = UnityEngine.JsonUtility.ToJson(_userSettings);
				UnityEngine.PlayerPrefs.SetString(PLAYER_PREFS_USER_SETTINGS, strResult);
				UnityEngine.PlayerPrefs.Save();
			}
		}
	}
}
