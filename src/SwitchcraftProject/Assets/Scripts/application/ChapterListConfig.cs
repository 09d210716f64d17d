/*
 * Serializable list of chapter entries, each with a number, title, id and first and last level,
 * plus a lookup of one entry by chapter number.
 */
using System;
using System.Collections.Generic;

namespace alsanor.switchcraft.application
{
	[Serializable]
	public class ChapterListConfig
	{
		public List<ChapterListElementConfig> chapters = new List<ChapterListElementConfig>();

		public ChapterListElementConfig GetChapter(int chapter)
		{
			// List.Find returns the first matching entry, or null when no entry has that chapter
			// number.
			return chapters.Find((elem) => elem.chapter == chapter);
		}
	}

	[Serializable]
	public class ChapterListElementConfig
	{
		public int chapter;

		public string title;

		public string id;

		public int firstLevel;

		public int lastLevel;
	}
}
