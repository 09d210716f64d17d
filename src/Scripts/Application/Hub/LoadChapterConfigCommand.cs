using System;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// Loads a chapter's config: the copy modified with the conversation editor, unless the debug options force
    /// the bundled one for that chapter, else the bundled one.
    /// </summary>
    public class LoadChapterConfigCommand : BaseCommand
    {
        public const string CHAPTERS_PATH = "Story/Chapters/";

        public ChapterConfig Execute(string chapterId)
        {
            string json = DebugOptions.Instance.chapterIdsForcingUnmodifiedChapter.Contains(chapterId)
                ? null
                : QuestConversationEditorUtils.LoadModifiedChapterJson(chapterId);
            return FromJson<ChapterConfig>(json ?? LoadText(chapterId)) ?? new ChapterConfig();
        }

        public static string LoadText(string name)
        {
            TextAsset textAsset = Resources.Load<TextAsset>(CHAPTERS_PATH + name);
            return textAsset != null ? textAsset.text : null;
        }

        public static T FromJson<T>(string json) where T : class
        {
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (ArgumentException ex)
            {
                SBDebug.LogError(ex, "Can't parse " + typeof(T).Name);
                return null;
            }
        }
    }
}
