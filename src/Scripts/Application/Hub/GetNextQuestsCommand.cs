using System.Collections.Generic;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// The quests of the current chapter that are not done yet and whose previous quests and choices are.
    /// Quests to skip and consequences to force come from the debug options.
    /// </summary>
    public class GetNextQuestsCommand : BaseCommand
    {
        [Inject] protected ChapterModel _chapterModel;
        [Inject] protected UserDataModel _userDataModel;

        public List<QuestConfig> Execute()
        {
            return _chapterModel.currentChapterConfig.quests.FindAll(quest =>
                !IsDone(quest.id) &&
                (quest.prevQuests.Count == 0 || (quest.isOnlyOnePrevQuestRequired ? quest.prevQuests.Exists(IsDone) : quest.prevQuests.TrueForAll(IsDone))) &&
                quest.prevChoices.TrueForAll(HasConsequence));
        }

        private bool IsDone(string questId)
        {
            return _userDataModel.progress.storyProgress.IsQuestComleted(questId) ||
                   PlayerPrefs.GetInt(DebugQuestsToSkipRoot.GetSkipKey(questId), 0) == 1;
        }

        private bool HasConsequence(string consequence)
        {
            return _userDataModel.progress.storyProgress.consequences.Contains(consequence) ||
                   PlayerPrefs.GetInt(DebugConsequencesRoot.GetConsequenceKey(consequence), 0) == 1;
        }
    }
}
