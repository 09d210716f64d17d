/*
 * Serializable story state: currency counters, the current chapter (starting at 1), per-chapter,
 * per-quest and per-slot records, and consequence strings. Lookups are linear searches; the quest
 * and chapter getters append a default record on a miss, so even checks like IsQuestNew grow the
 * lists. The decoration and consequence adders skip duplicates.
 */
namespace alsanor.switchcraft.application
{
	using System.Collections.Generic;
	using UnityEngine;

	[System.Serializable]
	public class StoryProgress
	{
		public int currency;
		public int currencySpent;
		public int currentChapter = 1;
		public List<DecorationPreference> decorationPreferences = new List<DecorationPreference>();
		public List<ChapterProgress> chapterProgresses = new List<ChapterProgress>();
		public List<string> consequences = new List<string>();
		public List<QuestProgress> questProgresses = new List<QuestProgress>();

		/// <summary>
		/// Returns the first record with a matching id, or adds and returns a new one holding only
		/// that id, so the result is never null.
		/// </summary>
		public QuestProgress GetQuestProgress(string questId)
		{
			QuestProgress questProgress = questProgresses.Find((QuestProgress qp) => {
				return qp.id == questId;
			});

			if (questProgress == null)
			{
				questProgress = new QuestProgress { id = questId };
				questProgresses.Add(questProgress);
			}

			return questProgress;
		}

		public ChapterProgress GetChapterProgress(int chapter)
		{
			ChapterProgress chapterProgress = chapterProgresses.Find((ChapterProgress cp) => {
				return cp.chapter == chapter;
			});

			if (chapterProgress == null)
			{
				chapterProgress = new ChapterProgress { chapter = chapter};
				chapterProgresses.Add(chapterProgress);
			}

			return chapterProgress;			
		}

		/// <summary>
		/// A quest counts as new until its record's wasSeen is set; an unknown id yields true and
		/// leaves a fresh record behind.
		/// </summary>
		public bool IsQuestNew(string questId)
		{
			QuestProgress questProgress = GetQuestProgress(questId);
			return questProgress == null || !questProgress.wasSeen;
		}

		public bool IsQuestComleted(string questId)
		{
			QuestProgress questProgress = GetQuestProgress(questId);
			return questProgress != null && questProgress.isCompleted;
		}

		/// <summary>
		/// Example: currency 2 and currencySpent 3 give level 6; both zero give level 1.
		/// </summary>
		public int GetCurrentLevel()
		{
			// calculate progress by looking at the player's balance
			return currency + currencySpent + 1;
		}

		/// <summary>
		/// Unlike the getters above, this returns null when no preference has the slot id and adds
		/// nothing.
		/// </summary>
		public DecorationPreference GetDecorationPreference(string slotId)
		{
			return decorationPreferences.Find((DecorationPreference pref) => {
				return pref.slotId == slotId;
			});
		}

		/// <summary>
		/// The first decoration for a slot creates the preference without setting
		/// hasNewDecorations, while a later decoration not yet listed is added and sets the flag.
		/// </summary>
		public void AddDecoration(string decorationId)
		{
			string slotId = DecorationsConfig.GetSlotId(decorationId);
			DecorationPreference pref = GetDecorationPreference(slotId);
			if (pref == null)
			{
				decorationPreferences.Add(new DecorationPreference(){ slotId = slotId, unlockedDecorationIds = new List<string>{decorationId}});
			}
			else if (!pref.unlockedDecorationIds.Contains(decorationId))
			{
				pref.unlockedDecorationIds.Add(decorationId);
				pref.hasNewDecorations = true;
			}
		}

		public void AddConsequence(string consequence)
		{
			if (!consequences.Contains(consequence))
			{
				consequences.Add(consequence);
			}
		}
	}

	[System.Serializable]
	public class ChapterProgress
	{
		public int chapter;
		public bool sawAnnouncement;
		public bool didCompleteAllQuests;
	}

	[System.Serializable]
	public class QuestProgress
	{
		public string id;
		public bool wasSeen;
		public bool isCompleted;
		public bool seenNewBadge;
		public bool seenBeatableBadge;
	}

	[System.Serializable]
	public class DecorationPreference
	{
		public string slotId;
		public string selectedDecorationId;
		public bool hasNewDecorations;
		public List<string> unlockedDecorationIds = new List<string>();
	}
}
