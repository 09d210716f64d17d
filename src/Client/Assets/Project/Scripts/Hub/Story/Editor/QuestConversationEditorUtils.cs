/*
 * Keeps edited chapter JSON on disk as one "<chapterId>.json" file per chapter, in a
 * ModifiedChapters folder under Unity's persistent data path. Every path lookup creates that
 * folder if it is missing, so callers never need to create it. Chapters are saved, loaded, checked
 * and deleted by id. SerializeAsJSONForSaving sanitizes a chapter config and produces the indented
 * JSON to store.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
	public static class QuestConversationEditorUtils
	{
		const string MODIFIED_CHAPTERS_FOLDER = "ModifiedChapters";

		public static void SaveModifiedChapterJson(string chapterId, string json)
		{
			var path = GetModifiedChapterPath(chapterId);

			if (File.Exists(path))
				File.Delete(path);

			File.WriteAllText(path, json);
		}

		/// <summary>
		/// Returns null when the chapter has no saved edit.
		/// </summary>
		public static string LoadModifiedChapterJson(string chapterId)
		{
			var path = GetModifiedChapterPath(chapterId);

			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public static bool IsChapterModified(string chapterId)
		{
			return File.Exists(GetModifiedChapterPath(chapterId));
		}

		public static void DeleteModifiedChapter(string chapterId)
		{
			var path = GetModifiedChapterPath(chapterId);
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Hidden files are ignored here, but DeleteAllModifiedChapters removes them too.
		/// </summary>
		public static bool HasModifiedChapters()
		{
			var visibleFiles = Directory.GetFiles(GetModifiedChaptersPath())
				.Where((f) =>
				{
					var info = new FileInfo(f);
					return (info.Attributes & FileAttributes.Hidden) == 0;
				});

			return visibleFiles.Any();
		}

		public static void DeleteAllModifiedChapters()
		{
			var files = Directory.GetFiles(GetModifiedChaptersPath());
			foreach (var file in files)
			{
				File.Delete(file);
			}
		}

		public static string SerializeAsJSONForSaving(ChapterConfig chapterConfig)
		{
			// We need to write out the config with real null values
			// to make sure all the unused json nodes are removed

			ChapterConfigSanitizer.Process(chapterConfig);

			// Leaving out null properties drops the nodes the sanitizer cleared.
			return JsonConvert.SerializeObject(chapterConfig, Formatting.Indented, new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore,
			});
		}

		private static string GetModifiedChaptersPath()
		{
			var path = Path.Combine(Application.persistentDataPath, MODIFIED_CHAPTERS_FOLDER);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		private static string GetModifiedChapterPath(string chapterId)
		{
			return Path.Combine(GetModifiedChaptersPath(), chapterId + ".json");
		}
	}
}
