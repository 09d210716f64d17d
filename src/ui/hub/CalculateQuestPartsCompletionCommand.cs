/*
 * Counts the quests in the current chapter that share the given quest's group, and how many of
 * them the player's story progress marks as completed.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class CalculateQuestPartsCompletionCommand : BaseCommand
    {
        public struct Result
        {
            public int completed;
            public int total;
        }
        
        [Inject] protected ChapterModel _chapterModel;
        [Inject] protected UserDataModel _userDataModel;
        
        public Result Execute(QuestConfig questConfig)
        {
            Result result = new Result();

            // A null or empty group skips counting, so the default Result of zero completed out of
            // zero total is returned.
            if (!string.IsNullOrEmpty(questConfig.group))
            {
                // The given quest matches its own group, so it is counted when it is in the
                // current chapter; for example, a group of three quests with one done gives 1 of
                // 3.
                var quests = _chapterModel.currentChapterConfig.quests.FindAll(q => q.group == questConfig.group);

                result.total = quests.Count;
                result.completed = 0;
                foreach (var quest in quests)
                {
                    if (_userDataModel.progress.storyProgress.IsQuestComleted(quest.id))
                    {
                        result.completed += 1;
                    }
                }
            }
            
            return result;
        }
    }
}
