/*
 * Injectable set of application-wide signals: launch, a context-finished-loading notice carrying
 * the context name, a hub load request, and gameplay load and reload requests carrying start
 * parameters.
 */
using Alsanor.Signals;
using alsanor.spiritbubbles;
using alsanor.switchcraft.gameplay;

namespace alsanor.switchcraft.application
{
	public class ApplicationSignals : IInjectable
	{
		public readonly Signal launchApplication = new Signal();
        public readonly Signal<string> contextFinishedLoading = new Signal<string>();
        public readonly Signal loadHub = new Signal();
		public readonly Signal<GameplayStartParameters> loadGameplay = new Signal<GameplayStartParameters>();
		public readonly Signal<GameplayStartParameters> reloadGameplay = new Signal<GameplayStartParameters>();
	}
}
