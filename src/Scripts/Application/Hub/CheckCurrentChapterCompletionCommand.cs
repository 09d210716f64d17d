/*
 * Returns true when the next-quests command yields no quests. On the first such result for the
 * current chapter, it marks that chapter's quests as complete, saves user data and dispatches
 * updateHub.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// It will check if the currentChapter is completed.
    /// If so, we'll have to update the state.
    /// </summary>
    public class CheckCurrentChapterCompletionCommand : BaseCommand
    {
        [Inject] protected ChapterModel chapterModel;
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected HubSignals _hubSignals;

        public bool Execute()
        {
            var quests = _commandFactory.Get<GetNextQuestsCommand>().Execute();

            var didCompleteAllQuests = quests.Count == 0;
            if (didCompleteAllQuests)
            {
                var userStoryProgress = _userDataModel.progress.storyProgress;
                
                var progress = userStoryProgress.GetChapterProgress(userStoryProgress.currentChapter);
                // The stored flag makes the save and hub update happen once per chapter; later
                // calls with no quests only return true.
                if(!progress.didCompleteAllQuests)
                {
                    progress.didCompleteAllQuests = true;
                    _commandFactory.Get<SaveUserDataCommand>().Execute();
                    _hubSignals.updateHub.Dispatch();
                }
            }

            return didCompleteAllQuests;
        }
    }
}
