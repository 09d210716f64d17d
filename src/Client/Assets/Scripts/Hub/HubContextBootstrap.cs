using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using UnityEngine;
using UnityEngine.EventSystems;

namespace alsanor.switchcraft.hub
{
	/// <summary>
	/// The Hub scene's context, started under the application context each time the scene is shown. The hub's
	/// models outlive a context, since the scene is kept while gameplay runs and its roots hook up to them once;
	/// dialogs start on a fresh stack each time. The scene's event system is destroyed when gameplay loads, so the
	/// hub makes itself a new one when it is shown again.
	/// </summary>
	public class HubContextBootstrap : ChildContextBootstrap
	{
		public HubRoot hubRoot;
		public HubUIRoot hubUIRoot;
		public CoroutineRunner coroutineRunner;

		private readonly HubSignals _hubSignals = new HubSignals();
		private readonly ChapterModel _chapterModel = new ChapterModel();
		private readonly QuestConversationModel _questConversationModel = new QuestConversationModel();
		private readonly QuestConversationTrackingModel _questConversationTrackingModel = new QuestConversationTrackingModel();
		private bool _isConstructed;

		public override void BootstrapContext(Context parent)
		{
			context = new Context(this, parent);
			Injector injector = context.injector;

			injector.Bind<ICoroutineRunner>(coroutineRunner);
			injector.Bind(new ModalDialogModel());
			injector.Bind(_hubSignals);
			injector.Bind(_chapterModel);
			injector.Bind(_questConversationModel);
			injector.Bind(_questConversationTrackingModel);

			context.Start();

			if (EventSystem.current == null)
			{
				new GameObject("SpiritBubblesEventSystem").AddComponent<SpiritBubblesEventSystem>().transform.SetParent(transform);
			}

			injector.Inject(hubRoot);
			injector.Inject(hubUIRoot);
			if (!_isConstructed)
			{
				_isConstructed = true;
				hubRoot.OnPostConstruct();
				hubUIRoot.OnPostConstruct();
			}
		}

		public override void ReleaseContext()
		{
			if (context != null)
			{
				context.Release();
				context = null;
			}
		}
	}
}
