// The scenes and prefabs of Switchcraft, in place of the engine's scene and prefab files: which root scripts each
// holds and which roots carry the tag "Injectable" (the puzzle core's injector looks for views there). A modal
// dialog or action panel scene needs no entry: the stand-in loads the root type named after it plus "Root".
using System.Linq;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.applicationlauncher;
using alsanor.switchcraft.gameplay;
using alsanor.switchcraft.hub;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using PuzzleCore;
using PuzzleCore.switchcraft;
using UnityEngine.StandIn;

namespace Switchcraft.Host
{
    public static class SceneTable
    {
        public const string Launcher = "Launcher";
        const string Injectable = "Injectable";

        public static void Fill()
        {
            Scenes.Register(Launcher).Root(typeof(DontEverDestroyServices)).Root(typeof(StartApplication)).Root(typeof(CoroutineRunner));
            Scenes.Register("Loading").Root(typeof(LoadingRoot));
            Scenes.Register("Application").Root(typeof(ApplicationContextBootstrap));
            Scenes.Register("Hub").Root(typeof(HubContextBootstrap)).Root(typeof(HubRoot)).Root(typeof(HubUIRoot));
            Scenes.Register("Gameplay")
                .Root(typeof(GameplayContextBootstrap))
                .Root(typeof(GameplayRoot), Injectable).Setup(GameplayLayout)
                .Root(typeof(BoardView), Injectable)
                .Root(typeof(CanvasView), Injectable)
                .Root(typeof(MovesView), Injectable)
                .Root(typeof(ObjectiveListView), Injectable)
                .Root(typeof(BoosterListView), Injectable)
                .PrefabArray<BoosterView>("boosterPrefabs", v => v.state = BoosterState.Available, v => v.state = BoosterState.Active,
                    v => v.state = BoosterState.Exhausted, v => v.state = BoosterState.Locked)
                .Root(typeof(LevelLabelView), Injectable)
                .Root(typeof(SwitchCraftLastHurrahView), Injectable);
            Scenes.Register("ForceUpdate").Root(typeof(ForceUpdateRoot));
            Scenes.Register("ErrorOverlay").Root(typeof(ErrorOverlay));
            Scenes.Register("Empty");
            Scenes.Register("LevelEditor").Root(typeof(LevelEditorContext), Injectable);
            Scenes.Register("DrawSymbolTestScene").Root(typeof(alsanor.switchcraft.experimental.DrawSymbolTestScene));
            Prefabs.Register("Engine").Root(typeof(Engine));
            Prefabs.Register("Entities/*").Root(null, typeof(EntityView), typeof(SpriteView), typeof(UnityEngine.Animation)).Setup(HintClips);
            Prefabs.Register("FX/*").Root(null, typeof(EntityView), typeof(UnityEngine.SpriteRenderer));
        }

        /// <summary>The gameplay screen's layout: the round's HUD (moves, objectives, boosters, level) in the UI root
        /// that the round shows once its intro is over, the CI buttons in the CI panel.</summary>
        static void GameplayLayout(UnityEngine.GameObject gameplay)
        {
            var root = gameplay.GetComponent<GameplayRoot>();
            root.ci_winButton.transform.SetParent(root.ci_debugPanel.transform);
            root.ci_outOfMovesButton.transform.SetParent(root.ci_debugPanel.transform);
            foreach (var hud in gameplay.scene.GetRootGameObjects().Where(g => g.GetComponent<MovesView>() || g.GetComponent<ObjectiveListView>() ||
                g.GetComponent<BoosterListView>() || g.GetComponent<LevelLabelView>()))
                hud.transform.SetParent(root.uiRoot.transform);
        }

        /// <summary>An entity's hint clips: a nudge towards each neighbour, and the reset to its rest pose.</summary>
        static void HintClips(UnityEngine.GameObject entity)
        {
            var animation = entity.GetComponent<UnityEngine.Animation>();
            foreach (var name in new[] { "1,0", "-1,0", "0,1", "0,-1" }.Select(d => Animations.Hint + "_" + d).Append("hint_reset"))
                animation.AddClip(Clips.Animation(name, 1f), name);
        }
    }
}
