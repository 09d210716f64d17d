/*
 * Copies the consequences and decorations gathered during the current conversation into the stored
 * story progress. Each unlocked decoration is also reported to tracking with its slot id and the
 * "unlock" action. User data is saved once for each non-empty list, so one Execute can save zero,
 * one or two times.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub {

    public class SaveQuestConversationResultsCommand : BaseCommand {
        [Inject]
        protected QuestConversationModel _conversation;

        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected ITrackingService _trackingService;

        public void Execute() {
            SaveConsequences();
            SaveUnlockedDecorations();
        }

        private void SaveConsequences() {
            // An empty list skips both the loop and the save, so a conversation with no
            // consequences writes nothing.
            if (_conversation.currentDialogueConsequences.Count > 0) {
                foreach (string consequence in _conversation.currentDialogueConsequences) {
                    _userDataModel.progress.storyProgress.AddConsequence(consequence);
                }
                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
        }

        private void SaveUnlockedDecorations() {
            if (_conversation.currentDialogueDecorations.Count > 0) {
                foreach (string decoration in _conversation.currentDialogueDecorations) {
                    _userDataModel.progress.storyProgress.AddDecoration(decoration);
                    // DecorationsConfig maps the decoration to its slot, so tracking records where
                    // the decoration belongs as well as its name.
                    _trackingService.TrackDecoration(DecorationsConfig.GetSlotId(decoration), "unlock", decoration);
                }
                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
        }
    }
}
