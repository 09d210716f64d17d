/*
 * Hub signals: updateHub, which HubRoot answers by redrawing decoration slots, and a boolean coin
 * signal.
 */
using Alsanor.Signals;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.hub
{
	public class HubSignals : IInjectable
	{
		public readonly Signal updateHub = new Signal();
		public readonly Signal<bool> autoUpdateCoins = new Signal<bool>();
	}
}
