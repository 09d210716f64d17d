/*
 * For each next quest, the new badge counts as unseen if the quest was never seen and its new
 * badge unmarked, and the beatable badge if currency covers the price and that badge is unmarked.
 * Each such badge clears its status field and is marked at once, and user data is saved only if a
 * mark changed.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// Whether the player has already seen the journal's badges for the next quests (new ones, ones the player
    /// can afford); from now on they count as seen.
    /// </summary>
    public class GetAndUpdateBadgeStatusCommand : BaseCommand
    {
        public struct BadgeStatus
        {
            public bool seenNew;
            public bool seenBeatable;
        }

        [Inject] protected UserDataModel _userDataModel;

        public BadgeStatus Execute()
        {
            StoryProgress storyProgress = _userDataModel.progress.storyProgress;
            // Both start true, so with no next quests nothing counts as unseen; one unseen
            // affordable quest makes both false, and a second call returns both true.
            var status = new BadgeStatus { seenNew = true, seenBeatable = true };
            bool changed = false;

            foreach (QuestConfig quest in _commandFactory.Get<GetNextQuestsCommand>().Execute())
            {
                QuestProgress questProgress = storyProgress.GetQuestProgress(quest.id);
                if (!questProgress.wasSeen && !questProgress.seenNewBadge)
                {
                    status.seenNew = false;
                    questProgress.seenNewBadge = changed = true;
                }
                if (quest.price <= storyProgress.currency && !questProgress.seenBeatableBadge)
                {
                    status.seenBeatable = false;
                    questProgress.seenBeatableBadge = changed = true;
                }
            }

            if (changed)
            {
                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
            return status;
        }
    }
}
