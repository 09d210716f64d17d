/*
 * Adds a feature key to the progress's unlocked list and saves, doing nothing for a key already
 * there, so repeated calls write at most once.
 */
namespace alsanor.switchcraft.application
{
	using alsanor.spiritbubbles;
	using alsanor.spiritbubbles.foundation;

	public class UnlockFeatureCommand : BaseCommand
	{
		[Inject]
		protected UserDataModel _userDataModel;

		public void Execute(string feature)
		{
			if (!_userDataModel.progress.featuresUnlocked.Contains(feature))
			{
				_userDataModel.progress.featuresUnlocked.Add(feature);
				_commandFactory.Get<SaveUserDataCommand>().Execute();
			}
		}
	}
}
