/*
 * Prepares the puzzle user state for a level by setting its level number, its boosters from stored
 * progress and a save handler.
 */
namespace alsanor.switchcraft.application
{
	using alsanor.spiritbubbles.foundation;
	using PuzzleCore;

	public class LinkPuzzleCoreUserStateCommand : BaseCommand
	{
		[alsanor.spiritbubbles.Inject]
		protected UserDataModel _userDataModel;

		public void Execute(int levelNumber)
		{
			User user = Injector.Get<User>();

			user.state.currentLevelNumber = levelNumber;
			user.state.boosters = _userDataModel.progress.boosters;
			// The handler ignores the state it receives and saves through SaveUserDataCommand
			// instead.
			user.state.saveHandler = (User.State state) => {
				_commandFactory.Get<SaveUserDataCommand>().Execute();
			};
		}
	}
}
