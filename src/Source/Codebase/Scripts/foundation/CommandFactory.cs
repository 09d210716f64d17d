/*
 * Makes commands whose [Inject] fields are filled from the injector of the context that created
 * this factory.
 */
namespace alsanor.spiritbubbles.foundation
{
    public class CommandFactory
    {
        readonly Injector _injector;

        public CommandFactory(Injector injector)
        {
            _injector = injector;
        }

        /// <summary>A new command, injected from this factory's context.</summary>
        public T Get<T>() where T : new()
        {
            var command = new T();
            // The injector resolves unbound field types through its parent contexts.
            _injector.Inject(command);
            return command;
        }
    }
}
