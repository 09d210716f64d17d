using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
	/**
	 * Wrapper of the Adjust SDK.
	 */
	public interface IAdjustService : IInjectable
	{
		void Init();

		void Track(string eventToken, bool trackOnce);
	}
}
