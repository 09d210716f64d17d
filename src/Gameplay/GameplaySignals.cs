/*
 * Gameplay signals shared through the context injector, where the bootstrap binds one instance.
 */
using Alsanor.Signals;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.gameplay
{
    public class GameplaySignals : IInjectable
    {
        public readonly Signal pauseWithAndroidBackButton = new Signal();
        public readonly Signal giveUp = new Signal();
    }
}
