/*
 * ExecuteAsync starts Run as a coroutine, which pays and saves, starts conversation tracking, then
 * waits on the modal conversation dialog and reads its UserAction afterwards. User data is saved
 * after the payment, after a refund and after completion, so stored progress follows each outcome.
 * The "start" tracking event is sent before the dialog opens; "end" is sent only when the quest
 * completes.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// Buys a quest with story currency and plays its conversation; a conversation a tester edited is saved in its
    /// chapter's modified copy; unless the player quits it, the quest is completed, its features unlocked and the
    /// chapter checked for completion.
    /// </summary>
    public class StartQuestCommand : BaseAsyncCommand
    {
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected HubSignals _hubSignals;
        [Inject] protected ChapterModel _chapterModel;

        public Coroutine ExecuteAsync(QuestConfig quest)
        {
            return StartCoroutine(Run(quest));
        }

        private IEnumerator Run(QuestConfig quest)
        {
            StoryProgress storyProgress = _userDataModel.progress.storyProgress;
            storyProgress.currency -= quest.price;
            storyProgress.currencySpent += quest.price;
            _commandFactory.Get<SaveUserDataCommand>().Execute();

            _commandFactory.Get<SetupQuestConversationTrackingCommand>().Execute(quest.id);
            _commandFactory.Get<TrackQuestConversationCommand>().Execute("start");

            var showConversation = _commandFactory.Get<ShowModalDialogCommand<QuestConversationRoot, QuestConversationRoot.Result>>();
            Coroutine conversation = showConversation.ExecuteAsync(root =>
            {
                root.Configure(quest.conversation);
                return null;
            });
            // When no conversation coroutine comes back, the payment is undone and saved, so the
            // player keeps the currency for a quest that never played.
            if (conversation == null)
            {
                storyProgress.currency += quest.price;
                storyProgress.currencySpent -= quest.price;
                _commandFactory.Get<SaveUserDataCommand>().Execute();
                yield break;
            }
            yield return conversation;

            // The edited conversation replaces the quest's own inside the current chapter config;
            // a deep copy of that config is then serialized and saved under the id of
            // storyProgress.currentChapter.
            if (showConversation.UserAction.modifiedConversation != null)
            {
                quest.conversation = showConversation.UserAction.modifiedConversation;
                string chapterId = _chapterModel.chapterList.GetChapter(storyProgress.currentChapter).id;
                QuestConversationEditorUtils.SaveModifiedChapterJson(chapterId, QuestConversationEditorUtils.SerializeAsJSONForSaving(DeepCopy.WithJson(_chapterModel.currentChapterConfig)));
            }

            // A forced quit returns before completion: the quest stays open, no end event is
            // tracked and the spent currency is not returned, while any edit above is already
            // saved.
            if (showConversation.UserAction.didForceQuit)
            {
                yield break;
            }

            storyProgress.GetQuestProgress(quest.id).isCompleted = true;
            foreach (string feature in quest.featureUnlocks)
            {
                _commandFactory.Get<UnlockFeatureCommand>().Execute(feature);
            }
            _commandFactory.Get<TrackQuestConversationCommand>().Execute("end");
            _commandFactory.Get<SaveUserDataCommand>().Execute();
            // Runs after the completion flag and unlocks have been set and saved.
            _commandFactory.Get<CheckCurrentChapterCompletionCommand>().Execute();
            _hubSignals.updateHub.Dispatch();
        }
    }
}
