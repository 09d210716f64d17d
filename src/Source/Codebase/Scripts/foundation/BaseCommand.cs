/*
 * Base of commands; Injector fills _commandFactory because the nested Inject attribute derives
 * from spiritbubbles.Inject, which Injector looks for.
 */
namespace alsanor.spiritbubbles.foundation
{
    public abstract class BaseCommand
    {
        /// <summary>The framework's [Inject] (see alsanor.spiritbubbles.Inject).</summary>
        public class Inject : spiritbubbles.Inject
        {
        }

        [Inject]
        protected CommandFactory _commandFactory;
    }
}
