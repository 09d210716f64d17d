namespace alsanor.spiritbubbles.foundation
{
    /// <summary>A scope of bindings: its injector (falling back to the parent context's), which holds the
    /// context itself and the context's own CommandFactory.</summary>
    public class Context
    {
        public readonly Injector injector;

        public Context(ContextView contextView, Context parent = null)
        {
            injector = new Injector(parent?.injector);
            // Bound under the runtime type, so a subclass context is injected as its own type.
            injector.Bind(GetType(), this);
            injector.Bind(new CommandFactory(injector));
        }

        /// <summary>Injects the values bound so far.</summary>
        public virtual void Start()
        {
            injector.InjectBindings();
        }

        public virtual void Release()
        {
            injector.Release();
        }
    }
}
