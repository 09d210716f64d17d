/*
 * Base of the controllers BaseControllerContext creates: it calls PostConstruct only after every
 * controller is injected, and Deconstruct on release, which reach the overridable OnPostConstruct
 * and OnDeconstruct hooks.
 */
namespace alsanor.spiritbubbles.foundation
{
    public abstract class BaseController
    {
        /// <summary>The framework's [Inject] (see alsanor.spiritbubbles.Inject).</summary>
        public class Inject : spiritbubbles.Inject
        {
        }

        internal void PostConstruct()
        {
            OnPostConstruct();
        }

        internal void Deconstruct()
        {
            OnDeconstruct();
        }

        protected virtual void OnPostConstruct()
        {
        }

        protected virtual void OnDeconstruct()
        {
        }
    }
}
