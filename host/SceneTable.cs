// The scenes and prefabs of Switchcraft, in place of the engine's scene and prefab files: which root scripts each
// holds and which roots carry the tag "Injectable" (the puzzle core's injector looks for views there). A modal
// dialog or action panel scene needs no entry: the stand-in loads the root type named after it plus "Root".
using System.Linq;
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
    /// <summary>
    /// Fill registers the content of each scene and prefab by name, along with the layout methods
    /// below as setup steps; Program.Start calls Fill before SceneManager.LoadScene, so the scene
    /// it loads is already known.
    /// </summary>
    public static class SceneTable
    {
        /// <summary>
        /// Program.Options starts this scene when no --scene is given, and Fill registers it first.
        /// </summary>
        public const string Launcher = "Launcher";
        /// <summary>
        /// Passed beside a root's types to mark that root; only the Gameplay and LevelEditor scenes
        /// use it.
        /// </summary>
        const string Injectable = "Injectable";

        public static void Fill()
        {
            // Each chained Root call adds one more root to the same scene; with a single type,
            // that root carries just that script.
            Scenes.Register(Launcher).Root(typeof(DontEverDestroyServices)).Root(typeof(StartApplication)).Root(typeof(CoroutineRunner));
            Scenes.Register("Loading").Root(typeof(LoadingRoot));
            // With the tag first (null here, so no tag), one root carries all the types that
            // follow: the application root together with its bootstrap.
            Scenes.Register("Application").Root(null, typeof(ApplicationRoot), typeof(ApplicationContextBootstrap));
            Scenes.Register("Hub").Root(typeof(HubContextBootstrap)).Root(typeof(HubRoot)).Root(typeof(HubUIRoot))
                .Root(typeof(SpiritBubblesEventSystem)).Root(typeof(DecorationSlot));
            // This takes the same form as Application: one untagged root holding the conversation
            // root and a Canvas.
            Scenes.Register("QuestConversation").Root(null, typeof(QuestConversationRoot), typeof(UnityEngine.Canvas));
            // Clips gives four named clips of 0.5 seconds each, and Prefab pairs the painterPrefab
            // field with the TextureMaskPainting type.
            Scenes.Register("DrawSymbolMinigame").Root(typeof(DrawSymbolMinigameRoot))
                .Clips(("transitionIn", 0.5f), ("transitionOut", 0.5f), ("retryAnimation", 0.5f), ("winAnimation", 0.5f))
                .Prefab("painterPrefab", typeof(TextureMaskPainting));
            // Items sets how many entries a named list holds: three toggles for gender and three
            // for age.
            Scenes.Register("AgeGenderSurvey").Root(typeof(AgeGenderSurveyRoot)).Items("genderToggles", 3).Items("ageGapToggles", 3);
            // The step editor gets three option input fields and four item panels.
            Scenes.Register("QuestConversationStepEditor").Root(typeof(QuestConversationStepEditorRoot)).Items("optionsInputFields", 3).Items("itemPanels", 4);
            // GameplayLayout, the setup of GameplayRoot, looks among this scene's root objects for
            // the HUD views, so those views must stay roots here. boosterPrefabs gets one
            // BoosterView per setter, fixed in turn to Available, Active, Exhausted and Locked.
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
                .Root(typeof(SwitchCraftLastHurrahView), Injectable)
                .Root(typeof(ShareEventStreamButton));
            // Unity's EventSystem is a root here, in ErrorOverlay and in DrawSymbolTestScene;
            // Program.Find answers "no event system" to every tap while EventSystem.current is
            // null.
            Scenes.Register("ForceUpdate").Root(typeof(ForceUpdateRoot)).Root(typeof(UnityEngine.EventSystems.EventSystem));
            Scenes.Register("ErrorOverlay").Root(typeof(ErrorOverlay)).Setup(ErrorOverlayLayout).Root(typeof(UnityEngine.EventSystems.EventSystem));
            Scenes.Register("AvatarSelection").Root(typeof(AvatarSelectionRoot)).Setup(Avatars);
            // Empty is registered with no roots, so loading it gives a scene without objects.
            Scenes.Register("Empty");
            // Child adds objects under the canvas root just before it. The alert starts inactive,
            // and its okButton calls AlertView.Hide. Holds names an object and the components it
            // carries, Nested pairs two object names, and Hidden lists the editor's templates and
            // tooltip parts by name.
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
            // The test scene's root carries the canvas, DrawingTestCamera leaves it a single
            // camera, and Adds puts an Image on targetPanel.
            Scenes.Register("DrawSymbolTestScene").Root(null, typeof(DrawSymbolTestScene), typeof(Canvas)).Setup(DrawingTestCamera).Adds("targetPanel", typeof(Image))
                .Root(typeof(UnityEngine.EventSystems.EventSystem));
            // One prefab per paint color, White, Red and Blue, is found by path under
            // DrawSymbolTestScene/, and each has a PaintColor root.
            foreach (var color in new[] { "White", "Red", "Blue" }) Prefabs.Register("DrawSymbolTestScene/" + color).Root(typeof(PaintColor));
            Prefabs.Register("Engine").Root(typeof(Engine));
            // Entity views the puzzle core loads by path ("Entities/<type>", with the hint clips), effects, and the
            // prefabs the level editor's view config points to; some hold more parts than the common entity view.
            Prefabs.Register("Entities/*").Root(null, typeof(EntityView), typeof(SpriteView), typeof(UnityEngine.Animation)).Setup(HintClips);
            // Effects get no Setup(HintClips), because that method needs an Animation component
            // and these prefabs lack one.
            Prefabs.Register("FX/*").Root(null, typeof(EntityView), typeof(UnityEngine.SpriteRenderer));
            // These paths add a SpriteRenderer to the common entity parts and keep the Animation
            // that HintClips fills.
            foreach (var path in new[] { "Entities/Gem", "Entities/LineGemH", "Entities/LineGemV", "Entities/XBombGem", "Entities/HiddenShape",
                "Entities/ColorReplacer", "LevelEditor/ReshuffleControl", "LevelEditor/ColorBox", "LevelEditor/DropItem",
                "LevelEditor/FreeMoveGem", "LevelEditor/SpawnerVisual" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(SpriteView), typeof(SpriteRenderer), typeof(UnityEngine.Animation)).Setup(HintClips);
            // These use HitpointsView in place of SpriteView, again with the Animation that
            // HintClips needs.
            foreach (var path in new[] { "Entities/GemGrowerGem1", "Entities/GemGrowerGem2", "Entities/GemGrowerGem3", "Entities/GemGrowerGem4",
                "Entities/GemGrowerGem5", "Entities/GemGrowerGem6", "LevelEditor/BackgroundField", "LevelEditor/Dirt", "LevelEditor/StaticBlocker", "LevelEditor/StrongStaticBlocker",
                "Entities/MultiTileBlocker" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(HitpointsView), typeof(SpriteRenderer), typeof(UnityEngine.Animation)).Setup(HintClips);
            // The level editor's two booster prefabs each carry only a BoosterView.
            Prefabs.Register("LevelEditor/BoosterSelected").Root(typeof(BoosterView));
            Prefabs.Register("LevelEditor/BoosterUnselected").Root(typeof(BoosterView));
            // These are entities drawn by a SpriteRenderer without SpriteView; they still keep an
            // Animation for HintClips.
            foreach (var path in new[] { "Entities/SpreadingField", "Entities/BombGem", "Entities/SwappableObjectiveRemover", "Entities/Gold",
                "Entities/Box", "Entities/GoldBox", "Entities/TransparentBox", "Entities/Granite", "Entities/Dirt", "Entities/Chain",
                "Entities/DirtWithItem", "Entities/SwappableTricklingBlocker", "Entities/DropItemRadiusTarget",
                "Entities/DropItemRadiusMovingTarget", "LevelEditor/Spawner", "LevelEditor/FluidSpawnerReceiver", "LevelEditor/EmptyField" })
                Prefabs.Register(path).Root(null, typeof(EntityView), typeof(SpriteRenderer), typeof(UnityEngine.Animation)).Setup(HintClips);
        }

        /// <summary>The gameplay screen's layout: the round's HUD (moves, objectives, boosters, level, the staging build's
        /// share button) in the UI root that the round shows once its intro is over, the CI buttons in the CI panel.</summary>
        static void GameplayLayout(UnityEngine.GameObject gameplay)
        {
            // The object handed in must carry GameplayRoot; otherwise root is null and the next
            // line throws.
            var root = gameplay.GetComponent<GameplayRoot>();
            // Both CI buttons move under ci_debugPanel, so showing or hiding that panel carries
            // them along.
            root.ci_winButton.transform.SetParent(root.ci_debugPanel.transform);
            root.ci_outOfMovesButton.transform.SetParent(root.ci_debugPanel.transform);
            // A root with any of the five HUD components moves under uiRoot, and once moved it is
            // no longer a scene root. Unity's Object-to-bool conversion turns each GetComponent
            // test false when that component is absent.
            foreach (var hud in gameplay.scene.GetRootGameObjects().Where(g => g.GetComponent<MovesView>() || g.GetComponent<ObjectiveListView>() ||
                g.GetComponent<BoosterListView>() || g.GetComponent<LevelLabelView>() || g.GetComponent<ShareEventStreamButton>()))
                hud.transform.SetParent(root.uiRoot.transform);
        }

        /// <summary>The error overlay's layout: the CI-only controls in the CI-only exception panel.</summary>
        static void ErrorOverlayLayout(UnityEngine.GameObject overlay)
        {
            // As in GameplayLayout, the object must carry the script it is read from, here
            // ErrorOverlay.
            var root = overlay.GetComponent<ErrorOverlay>();
            // The input field and the continue and restart buttons, three controls in all, end up
            // inside ci_exceptionPanel.
            foreach (var control in new Component[] { root.ci_exceptionTextInputField, root.ci_continueButton, root.ci_restartButton })
                control.transform.SetParent(root.ci_exceptionPanel.transform);
        }

        /// <summary>The avatars of the intro's avatar step: placeholders of their art.</summary>
        static void Avatars(UnityEngine.GameObject root)
        {
            // Enumerable.Range(1, 3) yields 1, 2 and 3, so avatar1, avatar2 and avatar3 load in
            // that order; a sprite that Resources cannot find is left null in the array.
            root.GetComponent<AvatarSelectionRoot>().avatarSelectionPanel.avatars = Enumerable.Range(1, 3).Select(i => Resources.Load<Sprite>("avatar" + i)).ToArray();
        }

        /// <summary>The drawing test scene's one UI camera: the canvas's camera, through which each painter reads the finger.</summary>
        static void DrawingTestCamera(UnityEngine.GameObject root)
        {
            var scene = root.GetComponent<DrawSymbolTestScene>();
            // The screen mesh painter's camera is the one kept; it is moved under the scene root
            // next.
            var camera = scene.screenMeshPainting.uiCamera;
            camera.transform.SetParent(root.transform);
            // This runs before the next line reassigns the field: reading
            // subdivTrailPainting.uiCamera after that would give the kept camera and destroy it.
            UnityEngine.Object.Destroy(scene.subdivTrailPainting.uiCamera.gameObject);
            // The canvas and the trail painter both now point at the kept camera, so one camera
            // serves the canvas and both painters.
            root.GetComponent<Canvas>().worldCamera = scene.subdivTrailPainting.uiCamera = camera;
        }

        /// <summary>An entity's hint clips: a nudge towards each neighbour, and the reset to its rest pose.</summary>
        static void HintClips(UnityEngine.GameObject entity)
        {
            // Every prefab set up with HintClips registers an Animation, so this lookup finds one.
            var animation = entity.GetComponent<UnityEngine.Animation>();
            // This builds five names, Animations.Hint followed by _1,0, _-1,0, _0,1 and _0,-1,
            // then hint_reset; each gets a one-second clip added under that same name.
            foreach (var name in new[] { "1,0", "-1,0", "0,1", "0,-1" }.Select(d => Animations.Hint + "_" + d).Append("hint_reset"))
                animation.AddClip(Clips.Animation(name, 1f), name);
        }
    }
}
