/*
 * Injectable holder of the single shared UserProgress, which commands and services read and
 * replace.
 */
namespace alsanor.switchcraft.application
{
	using alsanor.spiritbubbles;

	public class UserDataModel : IInjectable
	{
		public UserProgress progress = new UserProgress();
	}
}
