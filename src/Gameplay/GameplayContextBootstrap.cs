/*
 * Creates and destroys the gameplay child context. BootstrapContext builds a GameplayContext with
 * this bootstrap as its view and keeps its injector. It binds shared instances, starts the
 * context, injects gameplayRoot, activates the PuzzleCore engine and only then calls the root's
 * OnPostConstruct. ReleaseContext reverses this and ends the level through GameplayPuzzleCoreFlow.
 */
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayContextBootstrap : ChildContextBootstrap
    {
        public GameplayRoot gameplayRoot;
        public CoroutineRunner coroutineRunner;
        public BlockInputEngine blockInputEngine;

        /// <summary>
        /// Taken from the created context so ReleaseContext can release it. It is null before
        /// bootstrapping and after release.
        /// </summary>
        Injector _injector;

        public override void BootstrapContext(Context parent)
        {
            var gameplayContext = new GameplayContext(contextView: this, parent);
            this.context = gameplayContext;
            this._injector = gameplayContext.injector;

            // These bindings come before Start() and before gameplayRoot is injected, so that
            // injection can resolve them. Each bootstrap binds new model and signal instances.
            this._injector.Bind<ICoroutineRunner>(this.coroutineRunner);
            this._injector.Bind<ModalDialogModel>(new ModalDialogModel());
            this._injector.Bind<GameplaySignals>(new GameplaySignals());
            this._injector.Bind<RoundModel>(new RoundModel());

            gameplayContext.Start();

            this._injector.Inject(this.gameplayRoot);

            // The engine's EventSystem becomes the current one only when an engine instance
            // exists. Otherwise the current event system is left as it was.
            if (PuzzleCore.Engine.instance != null)
            {
                PuzzleCore.Engine.instance.gameObject.SetActive(true);
                UnityEngine.EventSystems.EventSystem.current = PuzzleCore.Engine.instance.GetComponent<UnityEngine.EventSystems.EventSystem>();
            }

            gameplayRoot.OnPostConstruct();
        }

        public override void ReleaseContext()
        {
            // Each reference is nulled after release, so a second ReleaseContext skips these two
            // steps. The lines after them still run every time, including EndLevel.
            if (this._injector != null)
            {
                this._injector.Release();
                this._injector = null;
            }

            if (this.context != null)
            {
                this.context.Release();
                this.context = null;
            }

            UnityEngine.EventSystems.EventSystem.current = null;

            if (PuzzleCore.Engine.instance != null)
            {
                PuzzleCore.Engine.instance.gameObject.SetActive(false);
            }
            PuzzleCore.Injector.Get<GameplayPuzzleCoreFlow>().EndLevel();
        }
    }
}
