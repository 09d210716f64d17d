using alsanor.switchcraft.application;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>The view of a context that a main scene starts under the application context, and releases when
    /// the scene goes inactive.</summary>
    public abstract class ChildContextBootstrap : ContextView
    {
        public abstract void BootstrapContext(Context parent);

        public abstract void ReleaseContext();

        public void RegisterContext(ApplicationContext app, string name)
        {
            app.RegisterSceneContext(name, this);
        }
    }
}
