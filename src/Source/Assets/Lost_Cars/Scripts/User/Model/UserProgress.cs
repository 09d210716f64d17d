/*
 * Serializable player progress that round-trips as JSON tagged with format version 1. Loading
 * rejects null input, null data and versions above 1, deserializes, then runs migrations from the
 * stored version upward. Merge picks one whole record by priorityInMerge rather than combining
 * fields, and RemoteUserDataService uses these members to move progress to and from the server.
 */
namespace alsanor.switchcraft.application
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;
	using PuzzleCore;
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;
	using UnityEngine;

	[System.Serializable]
	public class UserProgress : IConvertibleToFormatVersionedData
	{
		private static class FormatVersion
		{
			public const int NUMBER = 1;
		}

		/// <summary>
		/// Both progress bases will be overwritten by the one with higher priority ( = higher priority number)
		/// </summary>
		public int priorityInMerge = 0;
		/// <summary>
		/// Default starting balance for a newly constructed record; CreateNewUserProgressCommand
		/// overwrites it from config.
		/// </summary>
		public int coins = 3500;
		public string name;
		public TrackingConstants.Template.AgeGap ageGap;
		public TrackingConstants.Template.Gender gender;
		public Lives lives = new Lives();
		public List<string> featuresUnlocked = new List<string>();
		public List<Booster> boosters = new List<Booster>();
		public VideoAdsInventory videoAdsInventory = new VideoAdsInventory();
		public StoryProgress storyProgress = new StoryProgress();

		/// <summary>
		/// Matches by booster type only and returns null when no entry has that type.
		/// </summary>
		public Booster GetBooster(BoostersConfig.BoostersConfigItem boosterConfig)
		{
			return boosters.Find((Booster b) => {
				return b.type == boosterConfig.type;
			});
		}

		public IFormatVersionedData ToFormatVersionedData()
		{
			return new FormatVersionedData(JsonConvert.SerializeObject(this), FormatVersion.NUMBER);
		}

		/// <summary>
		/// True only for a strictly higher version, so version 1 data is supported and version 2 is
		/// not.
		/// </summary>
		public static bool IsFormatVersionedDataNewerThanSupported(IFormatVersionedData sbsData)
		{
			return sbsData.FormatVersion > FormatVersion.NUMBER;
		}

		public static UserProgress FromFormatVersionedData(IFormatVersionedData formatVersionedData)
		{
			if (formatVersionedData == null)
			{
				throw new UnityException("formatVersionedData was null");
			}

			if (formatVersionedData.Data == null)
			{
				throw new UnityException("formatVersionedData.Data was null");
			}

			if (formatVersionedData.FormatVersion > FormatVersion.NUMBER)
			{
				throw new UnityException("FormatVersion of foreign UserProgress was higher.");
			}

			// A JSON null literal deserializes to null, which the check below turns into an
			// exception.
			var userProgress = JsonConvert.DeserializeObject<UserProgress>(formatVersionedData.Data);
			if (userProgress == null)
			{
				throw new UnityException("Could not load user progress");
			}

			ApplyMigrations(formatVersionedData.FormatVersion, userProgress);
			return userProgress;
		}

		public static void ApplyMigrations(int dataFormatVersion, UserProgress data)
		{
			List<BaseMigration<UserProgress>> migrations = new List<BaseMigration<UserProgress>>()
			{
			};

			// A migration runs only if its FromFormatVersion equals the version reached so far, so
			// the list must be ordered; e.g. migrations 0→1 then 1→2 take version 0 data to
			// version 2 in one pass.
			int formatVersion = dataFormatVersion;
			foreach (var migration in migrations)
			{
				if (migration.FromFormatVersion == formatVersion) {
					migration.Execute(data);
					formatVersion = migration.ToFormatVersion;
				}
			}
		}

		public static UserProgress Merge(UserProgress localProgress, UserProgress remoteProgress)
		{
			// Merge: compares the integer values of priorityInMerge from both progress bases
			// the higher the value, the higher the priority, i.e. a value of 15 has a higher priority in
			// merging than the value 5
			if (localProgress.priorityInMerge > remoteProgress.priorityInMerge) {
				return localProgress;
			} else if (localProgress.priorityInMerge < remoteProgress.priorityInMerge) {
				return remoteProgress;
			}
			// default : localProgress 
			return localProgress;
		}
	}
}
