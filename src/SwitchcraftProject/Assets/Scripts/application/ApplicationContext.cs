/*
 * Application-level controller context that hands the application, lives and local-notification
 * controllers to its base class and keeps a name-keyed registry of scene child contexts, which
 * code registers once a scene context exists and looks up later by name.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
	public class ApplicationContext : BaseControllerContext, IInjectable
	{
		private readonly Dictionary<string, ChildContextBootstrap> _sceneContexts = new Dictionary<string, ChildContextBootstrap>();

		public ApplicationContext(ContextView view)
			: base(view)
		{
		}

		public void RegisterSceneContext(string name, ChildContextBootstrap context)
		{
			// Dictionary.Add throws ArgumentException on an existing key, so each name can be
			// registered only once.
			_sceneContexts.Add(name, context);
		}

		public bool IsContextLoaded(string name)
		{
			return _sceneContexts.ContainsKey(name);
		}

		public ChildContextBootstrap GetSceneContext(string name)
		{
			if (!IsContextLoaded(name))
			{
				SBDebug.LogError("Cannot access context {0} before loading and registering it", name);
			}
			return _sceneContexts[name];
		}

		protected override List<BaseController> CreateControllers()
		{
			return new List<BaseController> {
				new ApplicationController(),
				new LivesController(),
				new LocalNotificationsController()
			};
		}
	}
}
