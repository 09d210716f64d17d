/*
 * True when no chapter follows the current one and the current chapter's progress says all its
 * quests are complete.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// True once the player has completed every quest of the last chapter.
    /// </summary>
    public class IsAtTheEndOfContentCommand : BaseCommand
    {
        [Inject] protected ChapterModel _chapterModel;
        [Inject] protected UserDataModel _userDataModel;

        public bool Execute()
        {
            StoryProgress progress = _userDataModel.progress.storyProgress;
            // With three chapters listed, currentChapter 3 means no next chapter, while 2 still
            // has one.
            bool hasNextChapter = _chapterModel.chapterList.chapters.Count > progress.currentChapter;
            return !hasNextChapter && progress.GetChapterProgress(progress.currentChapter).didCompleteAllQuests;
        }
    }
}
