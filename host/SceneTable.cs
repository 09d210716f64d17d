// The scenes and prefabs of Switchcraft, in place of the engine's scene and prefab files: which root scripts each
// holds and which roots carry the tag "Injectable" (the puzzle core's injector looks for views there). A modal
// dialog or action panel scene needs no entry: the stand-in loads the root type named after it plus "Root".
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
            Scenes.Register("Hub").Root(typeof(HubContextBootstrap)).Root(typeof(HubRoot)).Root(typeof(HubUIRoot))
                .Root(typeof(SpiritBubblesEventSystem)).Root(typeof(DecorationSlot));
            Scenes.Register("QuestConversation").Root(null, typeof(QuestConversationRoot), typeof(UnityEngine.Canvas));
            Scenes.Register("DrawSymbolMinigame").Root(typeof(DrawSymbolMinigameRoot))
                .Clips(("transitionIn", 0.5f), ("transitionOut", 0.5f), ("retryAnimation", 0.5f), ("winAnimation", 0.5f))
                .Prefab("painterPrefab", typeof(TextureMaskPainting));
            Scenes.Register("AgeGenderSurvey").Root(typeof(AgeGenderSurveyRoot)).Items("genderToggles", 3).Items("ageGapToggles", 3);
            Scenes.Register("QuestConversationStepEditor").Root(typeof(QuestConversationStepEditorRoot)).Items("optionsInputFields", 3).Items("itemPanels", 4);
            Scenes.Register("Gameplay")
                .Root(typeof(GameplayContextBootstrap))
                .Root(typeof(GameplayRoot), Injectable)
                .Root(typeof(BoardView), Injectable)
                .Root(typeof(CanvasView), Injectable)
                .Root(typeof(MovesView), Injectable)
                .Root(typeof(ObjectiveListView), Injectable)
                .Root(typeof(BoosterListView), Injectable)
                .Root(typeof(LevelLabelView), Injectable)
                .Root(typeof(SwitchCraftLastHurrahView), Injectable);
            Scenes.Register("ForceUpdate").Root(typeof(ForceUpdateRoot));
            Scenes.Register("ErrorOverlay").Root(typeof(ErrorOverlay));
            Scenes.Register("Empty");
            Scenes.Register("LevelEditor").Root(typeof(LevelEditorContext), Injectable);
            Scenes.Register("DrawSymbolTestScene").Root(typeof(alsanor.switchcraft.experimental.DrawSymbolTestScene));
            Prefabs.Register("Engine").Root(typeof(Engine));
        }
    }
}
