using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// It will check if the announcement of the currentChapter still has to be shown.
    /// </summary>
    public class CheckIfNeedsChapterAnnouncement : BaseCommand
    {
        [Inject] protected UserDataModel _userDataModel;

        public bool Execute()
        {
            StoryProgress userStoryProgress = _userDataModel.progress.storyProgress;
            ChapterProgress progress = userStoryProgress.GetChapterProgress(userStoryProgress.currentChapter);
            
            return userStoryProgress.currentChapter > 1 && !progress.sawAnnouncement;
        }
    }
}
