/*
 * Loads stored progress through the local data service and then immediately runs
 * SaveUserDataCommand.
 */
namespace alsanor.switchcraft.application
{
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.application;
	using alsanor.spiritbubbles.foundation;

	public class LoadUserDataCommand : BaseCommand
	{
		[Inject]
		protected ILocalUserDataService _localUserDataService;

		public void Execute()
		{
			_localUserDataService.LoadProgress();

			_commandFactory.Get<SaveUserDataCommand>().Execute();
		}
	}
}
