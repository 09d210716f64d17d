/*
 * Builds a fresh UserProgress with lives and coins taken from the general config and an empty
 * name, then replaces the shared model's progress with it; nothing is saved here, so persisting it
 * is left to the caller.
 */
namespace alsanor.spiritbubbles.application
{
	using alsanor.switchcraft.application;
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;

	/// <summary>
	/// # CreateNewUserProgressCommand
	/// 
	/// ## Dependencies:
	/// - IConfigService
	/// - UserDataModel
	/// </summary>
	public class CreateNewUserProgressCommand : BaseCommand
	{
		[Inject]
		protected UserDataModel _userDataModel;
		[Inject]
		protected IConfigService _configService;

		public void Execute()
		{
			SBDebug.AddBreadcrumb("Creating new UserProgress");

			UserProgress userProgress = new UserProgress();

			GeneralConfig generalConfig = _configService.GetConfig<GeneralConfig>();

			userProgress.lives.amount = generalConfig.livesMax;
			userProgress.coins = generalConfig.startCoins;
			userProgress.name = string.Empty;

			_userDataModel.progress = userProgress;
		}
	}
}
