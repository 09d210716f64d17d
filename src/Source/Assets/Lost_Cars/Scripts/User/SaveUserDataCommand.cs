/*
 * Persists the current progress through the local data service; other commands and the coin screen
 * run it through the command factory after changing or loading progress.
 */
namespace alsanor.switchcraft.application
{
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.application;
	using alsanor.spiritbubbles.foundation;

	/// <summary>
	/// # SaveUserDataCommand
	/// 
	/// ## Dependencies:
	/// - ILocalUserDataService
	/// </summary>
	public class SaveUserDataCommand : BaseCommand
	{
		[Inject]
		protected ILocalUserDataService _localUserDataService;

		public void Execute()
		{
            _localUserDataService.SaveProgress();
		}
	}
}
