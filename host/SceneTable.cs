// The scenes and prefabs of Switchcraft, in place of the engine's scene and prefab files: which root scripts each
// holds and which roots carry the tag "Injectable" (the puzzle core's injector looks for views there). A modal
// dialog or action panel scene needs no entry: the stand-in loads the root type named after it plus "Root".
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.applicationlauncher;
using alsanor.switchcraft.experimental;
using alsanor.switchcraft.gameplay;
using alsanor.switchcraft.hub;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using PuzzleCore;
using PuzzleCore.switchcraft;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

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
            Scenes.Register("Application").Root(null, typeof(ApplicationRoot), typeof(ApplicationContextBootstrap));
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
            Scenes.Register("LevelEditor")
                .Root(typeof(CreateEngine))
                .Root(typeof(LevelEditorContext), Injectable)
                .Root(typeof(LevelEditorViewConfig), Injectable)
                .Root(Injectable, typeof(CanvasView), typeof(Canvas))
                .Child(typeof(LevelEditorActions))
                .Child(typeof(Brushes))
                .Child(typeof(BrushGroupPanel))
                .Child(typeof(LevelEditorObjectivesListView))
                .Child(typeof(LevelEditorAdditionalConfigView))
                .Child(typeof(SpawningSetsEditorView))
                .Child(typeof(LevelEditorMovesView))
                .Child(typeof(LevelEditorBoosterListView))
                .Child(typeof(AlertView), active: false).Calls("okButton", nameof(AlertView.Hide))
                .Root(typeof(LevelEditorBoardView), Injectable)
                .Holds("ToggleButton", typeof(Text))
                .Holds("verticalGroupWithLabelAndButtonTemplate", typeof(TextMeshProUGUI), typeof(Button))
                .Holds("buttonTemplate", typeof(TextMeshProUGUI))
                .Holds("toggleTemplate", typeof(TextMeshProUGUI))
                .Holds("deleteLvlButton", typeof(Image))
                .Nested("commentTooltipLabel", "tooltip")
                .Nested("prefab", "objectiveTemplates")
                .Hidden("commentEditView", "tooltip", "template", "ToggleButton", "verticalGroupTemplate", "verticalGroupWithLabelAndButtonTemplate", "horizontalLayoutGroup",
                    "dropdownTemplate", "dropdownWithImageTemplate", "inputFieldTemplate", "buttonTemplate", "toggleTemplate", "labelTemplate",
                    "imageTemplate");
            Scenes.Register("DrawSymbolTestScene").Root(null, typeof(DrawSymbolTestScene), typeof(Canvas)).Adds("targetPanel", typeof(Image));
            foreach (var color in new[] { "White", "Red", "Blue" }) Prefabs.Register("DrawSymbolTestScene/" + color).Root(typeof(PaintColor));
            Prefabs.Register("Engine").Root(typeof(Engine));
            // Entity views the puzzle core loads by path, and the prefabs the level editor's view config points to.
            foreach (var path in new[] { "Entities/Gem", "Entities/LineGemH", "Entities/LineGemV", "Entities/XBombGem", "Entities/HiddenShape",
                "Entities/ColorReplacer", "LevelEditor/ReshuffleControl", "LevelEditor/ColorBox", "LevelEditor/DropItem",
                "LevelEditor/FreeMoveGem", "LevelEditor/SpawnerVisual" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(SpriteView), typeof(SpriteRenderer));
            foreach (var path in new[] { "Entities/GemGrowerGem1", "Entities/GemGrowerGem2", "Entities/GemGrowerGem3", "Entities/GemGrowerGem4",
                "Entities/GemGrowerGem5", "Entities/GemGrowerGem6", "LevelEditor/BackgroundField", "LevelEditor/Dirt", "LevelEditor/StaticBlocker", "LevelEditor/StrongStaticBlocker" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(HitpointsView), typeof(SpriteRenderer));
            Prefabs.Register("LevelEditor/BoosterSelected").Root(typeof(BoosterView));
            Prefabs.Register("LevelEditor/BoosterUnselected").Root(typeof(BoosterView));
            foreach (var path in new[] { "Entities/SpreadingField", "Entities/BombGem", "Entities/SwappableObjectiveRemover", "Entities/Gold",
                "Entities/Box", "Entities/GoldBox", "Entities/TransparentBox", "Entities/Granite", "Entities/Dirt", "Entities/Chain",
                "Entities/DirtWithItem", "Entities/SwappableTricklingBlocker", "Entities/MultiTileBlocker", "Entities/DropItemRadiusTarget",
                "Entities/DropItemRadiusMovingTarget", "LevelEditor/Spawner", "LevelEditor/FluidSpawnerReceiver", "LevelEditor/EmptyField" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(SpriteRenderer));
        }
    }
}
