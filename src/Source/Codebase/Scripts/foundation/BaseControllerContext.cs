using System.Collections.Generic;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>A context that, on Start, creates its controllers, injects them and lets them hook up
    /// (OnPostConstruct), and on Release unhooks them (OnDeconstruct).</summary>
    public abstract class BaseControllerContext : Context
    {
        List<BaseController> _controllers = new List<BaseController>();

        protected BaseControllerContext(ContextView contextView, Context parent = null) : base(contextView, parent)
        {
        }

        protected abstract List<BaseController> CreateControllers();

        public override void Start()
        {
            base.Start();
            _controllers = CreateControllers();
            foreach (var controller in _controllers) injector.Inject(controller);
            foreach (var controller in _controllers) controller.PostConstruct();
        }

        public override void Release()
        {
            foreach (var controller in _controllers) controller.Deconstruct();
            _controllers.Clear();
            base.Release();
        }
    }
}
