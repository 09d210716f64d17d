using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    /// <summary>
    /// Moves the player to the next chapter and reloads the hub, whose startup announces the chapter.
    /// </summary>
    public class StartNextChapterCommand : BaseCommand
    {
        [Inject] protected UserDataModel _userDataModel;
        [Inject] protected ApplicationSignals _applicationSignals;
        [Inject] protected ITrackingService _trackingService;

        public void Execute()
        {
            _trackingService.TrackGenericEvent("start_chapter");
            _userDataModel.progress.storyProgress.currentChapter++;
            _commandFactory.Get<SaveUserDataCommand>().Execute();
            _applicationSignals.loadHub.Dispatch();
        }
    }
}
