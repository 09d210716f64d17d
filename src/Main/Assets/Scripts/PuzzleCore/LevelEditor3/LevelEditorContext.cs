/*
 * Scene entry point for the level editor. Awake binds the editor view factory and view config in
 * the injector, so that Start can create and initialise the LevelEditor with them.
 */
using UnityEngine;

namespace PuzzleCore
{
	public class LevelEditorContext : MonoBehaviour
	{
		[SerializeField] private LevelEditorViewConfig viewConfig;

		private void Awake()
		{
			Setup();
		}

		private void Start()
		{
			Injector.Create<LevelEditor>().Init();
		}

		public void Setup()
		{
			Injector.Bind<ViewFactory, LevelEditorViewFactory>();
			Injector.Set(this.viewConfig);
		}
	}
}
