/*
 * Routes each puzzle-engine event to the feature objects that handle it, so the engine only talks
 * to this one object. Features arrive through the [Inject] fields, and the constructor records
 * each one's runtime type so Has<T> can report whether a feature type is present. Each event
 * method calls its handlers in a fixed, hand-written order. Void events call every listed handler;
 * bool events chain the handlers with || so the first one returning true stops the rest;
 * SpawnDequeue uses ?? so the first non-null result wins. The two trickling features are reached
 * only when their flags in the public features object are set, and every event method is virtual
 * so a subclass can reroute a single event.
 */
using PuzzleCore;
using UnityEngine;
using alsanor.switchcraft.gameplay;
using Newtonsoft.Json.Linq;
using Alsanor.Coroutines;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Alsanor.Services.AssetBundleManager;

namespace PuzzleCore
{
	#pragma warning disable
	public class Events : Controller
	{
		/// <summary>
		/// Each [Inject] field holds one feature instance that the routing methods below call
		/// directly; there are 64 of them, and the constructor reads each one once.
		/// </summary>
		[Inject]
		private alsanor.switchcraft.gameplay.GameplayPuzzleCoreFlow gameplayPuzzleCoreFlow;
		[Inject]
		private alsanor.switchcraft.gameplay.SwitchCraftLastHurrah switchCraftLastHurrah;
		[Inject]
		private alsanor.switchcraft.gameplay.GameplaySoundFeature gameplaySoundFeature;
		[Inject]
		private alsanor.switchcraft.gameplay.GameplaySoundHooks gameplaySoundHooks;
		[Inject]
		private alsanor.switchcraft.gameplay.SwitchCraftEventStreamUploader switchCraftEventStreamUploader;
		[Inject]
		private alsanor.switchcraft.gameplay.SwitchcraftFrameRateServiceIntegration switchcraftFrameRateServiceIntegration;
		[Inject]
		private SwitchcraftLogger switchcraftLogger;
		[Inject]
		private PoolingPrewarm poolingPrewarm;
		[Inject]
		private TrackFps trackFps;
		[Inject]
		private UnitTestGenerator unitTestGenerator;
		[Inject]
		private BackgroundWithBorder backgroundWithBorder;
		[Inject]
		private TileDestroyBooster tileDestroyBooster;
		[Inject]
		private ResourcesLoader resourcesLoader;
		[Inject]
		private StandardAssetBundleManagerFactory standardAssetBundleManagerFactory;
		[Inject]
		private DoubleObjectiveRemoverGemPreGameBooster doubleObjectiveRemoverGemPreGameBooster;
		[Inject]
		private LineAndBombPreGameBooster lineAndBombPreGameBooster;
		[Inject]
		private PreGameBoostersLevelSetup preGameBoostersLevelSetup;
		[Inject]
		private RainbowPreGameBooster rainbowPreGameBooster;
		[Inject]
		private ReshuffleByReassigning reshuffleByReassigning;
		[Inject]
		private ReshuffleControl reshuffleControl;
		[Inject]
		private Swapper swapper;
		[Inject]
		private FluidTrickling fluidTrickling;
		[Inject]
		private TricklingSystem tricklingSystem;
		[Inject]
		private DirectionalTrickling directionalTrickling;
		[Inject]
		private FluidSpawnerReceiver fluidSpawnerReceiver;
		[Inject]
		private Box box;
		[Inject]
		private Chain chain;
		[Inject]
		private DirtWithItem dirtWithItem;
		[Inject]
		private Ice ice;
		[Inject]
		private BackgroundField backgroundField;
		[Inject]
		private HiddenShape hiddenShape;
		[Inject]
		private SpreadingField spreadingField;
		[Inject]
		private EmptyField emptyField;
		[Inject]
		private Gem gem;
		[Inject]
		private Spawner spawner;
		[Inject]
		private DropItem dropItem;
		[Inject]
		private GemObjective gemObjective;
		[Inject]
		private Gold gold;
		[Inject]
		private QueueObjective queueObjective;
		[Inject]
		private RadiusDropItem radiusDropItem;
		[Inject]
		private ClimbingGem climbingGem;
		[Inject]
		private Dirt dirt;
		[Inject]
		private Granite granite;
		[Inject]
		private MultiTileBlocker multiTileBlocker;
		[Inject]
		private StaticBlocker staticBlocker;
		[Inject]
		private SwappableTricklingBlocker swappableTricklingBlocker;
		[Inject]
		private GemGrower gemGrower;
		[Inject]
		private BombGem bombGem;
		[Inject]
		private LineGem lineGem;
		[Inject]
		private Rainbow rainbow;
		[Inject]
		private SuperGemCombos superGemCombos;
		[Inject]
		private SuperGemObjective superGemObjective;
		[Inject]
		private XBombGem xBombGem;
		[Inject]
		private SwappableObjectiveRemover swappableObjectiveRemover;
		[Inject]
		private SwitchcraftMatchDispatcher switchcraftMatchDispatcher;
		[Inject]
		private AddRowColumn addRowColumn;
		[Inject]
		private LevelEditor levelEditor;
		[Inject]
		private LevelMigrations levelMigrations;
		[Inject]
		private UndoRedoBrushes undoRedoBrushes;
		[Inject]
		private DoubleExplosionOverlay doubleExplosionOverlay;
		[Inject]
		private Hints hints;
		[Inject]
		private PushEntityAway pushEntityAway;
		[Inject]
		private SwapWithEmptyPartner swapWithEmptyPartner;
		[Inject]
		private ColorReplacer colorReplacer;

		/// <summary>
		/// Public flag holder; only its fluidTrickling and tricklingSystem flags are read here, and
		/// they gate those two features in LevelInitialized, EnableColorAssignment, Trickle,
		/// ConfirmDirection and LevelEnded, so either, both or neither may run.
		/// </summary>
		public Features features = new Features ();
		/// <summary>
		/// Exact runtime types of the injected features, written only by the constructor and read
		/// only by Has&lt;T&gt;; because it is a set, two fields whose instances share a type are
		/// stored once.
		/// </summary>
		private HashSet<Type> injectedFeatures = new HashSet<Type> ();

		/// <summary>
		/// Fills injectedFeatures with GetType() of all 64 injected fields in declaration order;
		/// GetType() returns the concrete runtime type, so a field declared as one class but
		/// holding a subclass instance is recorded under the subclass.
		/// </summary>
		public Events () : base()
		{
			injectedFeatures.Add (gameplayPuzzleCoreFlow.GetType ());
			injectedFeatures.Add (switchCraftLastHurrah.GetType ());
			injectedFeatures.Add (gameplaySoundFeature.GetType ());
			injectedFeatures.Add (gameplaySoundHooks.GetType ());
			injectedFeatures.Add (switchCraftEventStreamUploader.GetType ());
			injectedFeatures.Add (switchcraftFrameRateServiceIntegration.GetType ());
			injectedFeatures.Add (switchcraftLogger.GetType ());
			injectedFeatures.Add (poolingPrewarm.GetType ());
			injectedFeatures.Add (trackFps.GetType ());
			injectedFeatures.Add (unitTestGenerator.GetType ());
			injectedFeatures.Add (backgroundWithBorder.GetType ());
			injectedFeatures.Add (tileDestroyBooster.GetType ());
			injectedFeatures.Add (resourcesLoader.GetType ());
			injectedFeatures.Add (standardAssetBundleManagerFactory.GetType ());
			injectedFeatures.Add (doubleObjectiveRemoverGemPreGameBooster.GetType ());
			injectedFeatures.Add (lineAndBombPreGameBooster.GetType ());
			injectedFeatures.Add (preGameBoostersLevelSetup.GetType ());
			injectedFeatures.Add (rainbowPreGameBooster.GetType ());
			injectedFeatures.Add (reshuffleByReassigning.GetType ());
			injectedFeatures.Add (reshuffleControl.GetType ());
			injectedFeatures.Add (swapper.GetType ());
			injectedFeatures.Add (fluidTrickling.GetType ());
			injectedFeatures.Add (tricklingSystem.GetType ());
			injectedFeatures.Add (directionalTrickling.GetType ());
			injectedFeatures.Add (fluidSpawnerReceiver.GetType ());
			injectedFeatures.Add (box.GetType ());
			injectedFeatures.Add (chain.GetType ());
			injectedFeatures.Add (dirtWithItem.GetType ());
			injectedFeatures.Add (ice.GetType ());
			injectedFeatures.Add (backgroundField.GetType ());
			injectedFeatures.Add (hiddenShape.GetType ());
			injectedFeatures.Add (spreadingField.GetType ());
			injectedFeatures.Add (emptyField.GetType ());
			injectedFeatures.Add (gem.GetType ());
			injectedFeatures.Add (spawner.GetType ());
			injectedFeatures.Add (dropItem.GetType ());
			injectedFeatures.Add (gemObjective.GetType ());
			injectedFeatures.Add (gold.GetType ());
			injectedFeatures.Add (queueObjective.GetType ());
			injectedFeatures.Add (radiusDropItem.GetType ());
			injectedFeatures.Add (climbingGem.GetType ());
			injectedFeatures.Add (dirt.GetType ());
			injectedFeatures.Add (granite.GetType ());
			injectedFeatures.Add (multiTileBlocker.GetType ());
			injectedFeatures.Add (staticBlocker.GetType ());
			injectedFeatures.Add (swappableTricklingBlocker.GetType ());
			injectedFeatures.Add (gemGrower.GetType ());
			injectedFeatures.Add (bombGem.GetType ());
			injectedFeatures.Add (lineGem.GetType ());
			injectedFeatures.Add (rainbow.GetType ());
			injectedFeatures.Add (superGemCombos.GetType ());
			injectedFeatures.Add (superGemObjective.GetType ());
			injectedFeatures.Add (xBombGem.GetType ());
			injectedFeatures.Add (swappableObjectiveRemover.GetType ());
			injectedFeatures.Add (switchcraftMatchDispatcher.GetType ());
			injectedFeatures.Add (addRowColumn.GetType ());
			injectedFeatures.Add (levelEditor.GetType ());
			injectedFeatures.Add (levelMigrations.GetType ());
			injectedFeatures.Add (undoRedoBrushes.GetType ());
			injectedFeatures.Add (doubleExplosionOverlay.GetType ());
			injectedFeatures.Add (hints.GetType ());
			injectedFeatures.Add (pushEntityAway.GetType ());
			injectedFeatures.Add (swapWithEmptyPartner.GetType ());
			injectedFeatures.Add (colorReplacer.GetType ());
		}

		/// <summary>
		/// Answers by exact type equality in the set, not by assignability: if the injected
		/// instance is a subclass of T, Has&lt;T&gt;() is false. For example, Has&lt;Hints&gt;() is
		/// true only when the object in the hints field has runtime type exactly Hints.
		/// </summary>
		public bool Has<T> () where T: Feature
		{
			return injectedFeatures.Contains (typeof(T));
		}

		/// <summary>
		/// Pre-game booster setup runs first; then fluidTrickling and tricklingSystem, each only if
		/// its flag is set and in that order, before the remaining features in the listed order and
		/// the level editor last.
		/// </summary>
		public virtual void LevelInitialized ()
		{
			preGameBoostersLevelSetup.OnLevelInitialized ();
			if (features.fluidTrickling) {
				fluidTrickling.OnLevelInitialized ();
			}
			if (features.tricklingSystem) {
				tricklingSystem.OnLevelInitialized ();
			}
			gameplaySoundHooks.OnLevelInitialized ();
			tileDestroyBooster.OnLevelInitialized ();
			queueObjective.OnLevelInitialized ();
			spreadingField.OnLevelInitialized ();
			climbingGem.OnLevelInitialized ();
			spawner.OnLevelInitialized ();
			fluidSpawnerReceiver.OnLevelInitialized ();
			reshuffleControl.OnLevelInitialized ();
			hiddenShape.OnLevelInitialized ();
			ice.OnLevelInitialized ();
			radiusDropItem.OnLevelInitialized ();
			dropItem.OnLevelInitialized ();
			dirtWithItem.OnLevelInitialized ();
			multiTileBlocker.OnLevelInitialized ();
			box.OnLevelInitialized ();
			chain.OnLevelInitialized ();
			resourcesLoader.OnLevelInitialized ();
			levelEditor.OnLevelInitialized ();
		}

		/// <summary>
		/// Six features are told about the destroyed entity, each with the same argument; nothing
		/// here returns a value, so one handler cannot stop the others.
		/// </summary>
		public virtual void EntityDestroyed (Entity entity)
		{
			hiddenShape.OnEntityDestroyed (entity);
			ice.OnEntityDestroyed (entity);
			dirtWithItem.OnEntityDestroyed (entity);
			multiTileBlocker.OnEntityDestroyed (entity);
			box.OnEntityDestroyed (entity);
			chain.OnEntityDestroyed (entity);
		}

		public virtual void PowerUpCharged ()
		{
			colorReplacer.OnPowerUpCharged ();
		}

		/// <summary>
		/// Handlers are asked in this order and || stops at the first that returns true, which is
		/// also the method's result. Because context is passed by ref, a handler that changes it
		/// before returning false hands the changed context to the next one. Example: if rainbow
		/// returns true, xBombGem through superGemCombos are never called. doubleExplosionOverlay
		/// is the only handler that does not receive the context.
		/// </summary>
		public virtual bool Trigger (Entity e, TriggerType type, ref HitContext context)
		{
			return spreadingField.OnTrigger (e, type, ref context) || colorReplacer.OnTrigger (e, type, ref context) || rainbow.OnTrigger (e, type, ref context) || xBombGem.OnTrigger (e, type, ref context) || swappableObjectiveRemover.OnTrigger (e, type, ref context) || bombGem.OnTrigger (e, type, ref context) || lineGem.OnTrigger (e, type, ref context) || doubleExplosionOverlay.OnTrigger (e, type) || superGemCombos.OnTrigger (e, type, ref context);
		}

		/// <summary>
		/// The level editor is asked first; if it returns true, hints and the gameplay flow are
		/// skipped and true is returned. Only when both earlier handlers return false does the
		/// gameplay flow's answer decide the result.
		/// </summary>
		public virtual bool LevelWon ()
		{
			return levelEditor.OnLevelWon () || hints.OnLevelWon () || gameplayPuzzleCoreFlow.OnLevelWon ();
		}

		/// <summary>
		/// Same chaining as LevelWon: level editor, then hints, then the gameplay flow, stopping at
		/// the first true.
		/// </summary>
		public virtual bool LevelLost ()
		{
			return levelEditor.OnLevelLost () || hints.OnLevelLost () || gameplayPuzzleCoreFlow.OnLevelLost ();
		}

		/// <summary>
		/// Hints are not consulted here, unlike LevelWon and LevelLost; the level editor can claim
		/// the event before the gameplay flow sees it.
		/// </summary>
		public virtual bool OutOfMoves ()
		{
			return levelEditor.OnOutOfMoves () || gameplayPuzzleCoreFlow.OnOutOfMoves ();
		}

		/// <summary>
		/// Single-handler event: only the gameplay flow reacts to buying extra moves.
		/// </summary>
		public virtual void BuyExtraMoves ()
		{
			gameplayPuzzleCoreFlow.OnBuyExtraMoves ();
		}

		/// <summary>
		/// Every listed feature receives the same field entity in this order, with the level editor
		/// last, and no handler can stop the chain.
		/// </summary>
		public virtual void InitField (Entity e)
		{
			hiddenShape.OnInitField (e);
			spreadingField.OnInitField (e);
			radiusDropItem.OnInitField (e);
			dropItem.OnInitField (e);
			emptyField.OnInitField (e);
			spawner.OnInitField (e);
			fluidSpawnerReceiver.OnInitField (e);
			backgroundField.OnInitField (e);
			levelEditor.OnInitField (e);
		}

		/// <summary>
		/// Editor-only counterpart of InitField, reaching five features; here the level editor runs
		/// second rather than last.
		/// </summary>
		public virtual void LevelEditorInitField (Entity e)
		{
			hiddenShape.OnLevelEditorInitField (e);
			levelEditor.OnLevelEditorInitField (e);
			emptyField.OnLevelEditorInitField (e);
			spawner.OnLevelEditorInitField (e);
			fluidSpawnerReceiver.OnLevelEditorInitField (e);
		}

		/// <summary>
		/// Nineteen features receive every new item in this fixed order; the level editor and the
		/// sound hooks run last, after all item-type features have had their turn.
		/// </summary>
		public virtual void InitItem (Entity e)
		{
			staticBlocker.OnInitItem (e);
			rainbow.OnInitItem (e);
			colorReplacer.OnInitItem (e);
			climbingGem.OnInitItem (e);
			xBombGem.OnInitItem (e);
			swappableObjectiveRemover.OnInitItem (e);
			gemGrower.OnInitItem (e);
			radiusDropItem.OnInitItem (e);
			bombGem.OnInitItem (e);
			gem.OnInitItem (e);
			lineGem.OnInitItem (e);
			dropItem.OnInitItem (e);
			swappableTricklingBlocker.OnInitItem (e);
			dirt.OnInitItem (e);
			gold.OnInitItem (e);
			granite.OnInitItem (e);
			reshuffleControl.OnInitItem (e);
			levelEditor.OnInitItem (e);
			gameplaySoundHooks.OnInitItem (e);
		}

		/// <summary>
		/// Cover entities go to eight features, with reshuffle control first and the level editor
		/// last.
		/// </summary>
		public virtual void InitCover (Entity e)
		{
			reshuffleControl.OnInitCover (e);
			climbingGem.OnInitCover (e);
			ice.OnInitCover (e);
			dirtWithItem.OnInitCover (e);
			box.OnInitCover (e);
			multiTileBlocker.OnInitCover (e);
			chain.OnInitCover (e);
			levelEditor.OnInitCover (e);
		}

		/// <summary>
		/// True as soon as one of the three handlers accepts the swap trigger; colorReplacer is
		/// asked first, and superGemCombos only if neither of the others accepted.
		/// </summary>
		public virtual bool CheckForValidTriggerBySwapping (Entity triggeredEntity)
		{
			return colorReplacer.OnCheckForValidTriggerBySwapping (triggeredEntity) || rainbow.OnCheckForValidTriggerBySwapping (triggeredEntity) || superGemCombos.OnCheckForValidTriggerBySwapping (triggeredEntity);
		}

		/// <summary>
		/// All thirty features receive the same list instance in this order, so if they append
		/// their brush groups, the groups end up in the list in this call order.
		/// </summary>
		public virtual void LevelEditorInitBrushes (List<BrushGroup> brushGroups)
		{
			emptyField.OnLevelEditorInitBrushes (brushGroups);
			spawner.OnLevelEditorInitBrushes (brushGroups);
			addRowColumn.OnLevelEditorInitBrushes (brushGroups);
			gem.OnLevelEditorInitBrushes (brushGroups);
			preGameBoostersLevelSetup.OnLevelEditorInitBrushes (brushGroups);
			rainbow.OnLevelEditorInitBrushes (brushGroups);
			staticBlocker.OnLevelEditorInitBrushes (brushGroups);
			spreadingField.OnLevelEditorInitBrushes (brushGroups);
			climbingGem.OnLevelEditorInitBrushes (brushGroups);
			reshuffleControl.OnLevelEditorInitBrushes (brushGroups);
			xBombGem.OnLevelEditorInitBrushes (brushGroups);
			colorReplacer.OnLevelEditorInitBrushes (brushGroups);
			swappableObjectiveRemover.OnLevelEditorInitBrushes (brushGroups);
			gemGrower.OnLevelEditorInitBrushes (brushGroups);
			bombGem.OnLevelEditorInitBrushes (brushGroups);
			lineGem.OnLevelEditorInitBrushes (brushGroups);
			hiddenShape.OnLevelEditorInitBrushes (brushGroups);
			ice.OnLevelEditorInitBrushes (brushGroups);
			fluidSpawnerReceiver.OnLevelEditorInitBrushes (brushGroups);
			radiusDropItem.OnLevelEditorInitBrushes (brushGroups);
			dirtWithItem.OnLevelEditorInitBrushes (brushGroups);
			swappableTricklingBlocker.OnLevelEditorInitBrushes (brushGroups);
			dropItem.OnLevelEditorInitBrushes (brushGroups);
			multiTileBlocker.OnLevelEditorInitBrushes (brushGroups);
			chain.OnLevelEditorInitBrushes (brushGroups);
			dirt.OnLevelEditorInitBrushes (brushGroups);
			gold.OnLevelEditorInitBrushes (brushGroups);
			box.OnLevelEditorInitBrushes (brushGroups);
			granite.OnLevelEditorInitBrushes (brushGroups);
			backgroundField.OnLevelEditorInitBrushes (brushGroups);
		}

		/// <summary>
		/// Same shared-list pattern as LevelEditorInitBrushes: each feature gets the same
		/// objectives list in this fixed order.
		/// </summary>
		public virtual void LevelEditorInitPossibleObjectives (List<Objective> possibleObjectives)
		{
			rainbow.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			queueObjective.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			spreadingField.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			staticBlocker.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			xBombGem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			superGemObjective.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			climbingGem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			bombGem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			colorReplacer.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			swappableObjectiveRemover.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			ice.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			hiddenShape.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			lineGem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			radiusDropItem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			gemObjective.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			dropItem.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			swappableTricklingBlocker.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			multiTileBlocker.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			backgroundField.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			chain.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			dirt.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			gold.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			box.OnLevelEditorInitPossibleObjectives (possibleObjectives);
			granite.OnLevelEditorInitPossibleObjectives (possibleObjectives);
		}

		/// <summary>
		/// The first handler that returns true ends the chain, so later handlers cannot overwrite
		/// the string it wrote through the ref parameter. Example: if spawner returns true,
		/// gemGrower, hiddenShape and fluidSpawnerReceiver are skipped and true is returned with
		/// spawner's string.
		/// </summary>
		public virtual bool LevelEditorSerializeEntity (Entity e, ref string serialized)
		{
			return reshuffleControl.OnLevelEditorSerializeEntity (e, ref serialized) || spawner.OnLevelEditorSerializeEntity (e, ref serialized) || gemGrower.OnLevelEditorSerializeEntity (e, ref serialized) || hiddenShape.OnLevelEditorSerializeEntity (e, ref serialized) || fluidSpawnerReceiver.OnLevelEditorSerializeEntity (e, ref serialized);
		}

		/// <summary>
		/// Matches are handed to the match dispatcher alone; other features are not called from
		/// here.
		/// </summary>
		public virtual void ProcessMatch (Match match)
		{
			switchcraftMatchDispatcher.OnProcessMatch (match);
		}

		public virtual void EntityArrived (Entity e)
		{
			radiusDropItem.OnEntityArrived (e);
			dropItem.OnEntityArrived (e);
		}

		/// <summary>
		/// The single handler's answer is returned unchanged as the swap-validity result.
		/// </summary>
		public virtual bool CheckForValidSwap (Entity a, Entity b, Entity targetField)
		{
			return swapWithEmptyPartner.OnCheckForValidSwap (a, b, targetField);
		}

		/// <summary>
		/// Every listed feature is hit in order; gemGrower, climbingGem and multiTileBlocker
		/// receive only the entity, while the other three also get the hit context.
		/// </summary>
		public virtual void Hit (Entity e, HitContext context)
		{
			gemGrower.OnHit (e);
			switchCraftLastHurrah.OnHit (e, context);
			queueObjective.OnHit (e, context);
			spreadingField.OnHit (e, context);
			climbingGem.OnHit (e);
			multiTileBlocker.OnHit (e);
		}

		/// <summary>
		/// No feature receives Tap here; the body is empty, so the call has no effect unless a
		/// subclass overrides it.
		/// </summary>
		public virtual void Tap (Entity subject)
		{
		}

		/// <summary>
		/// Pushing an item aside is delegated to pushEntityAway alone, with the match that caused
		/// it.
		/// </summary>
		public virtual void PushItem (Entity subject, Match match)
		{
			pushEntityAway.OnPushItem (subject, match);
		}

		public virtual void LevelEditorInitItem (Entity e)
		{
			levelEditor.OnLevelEditorInitItem (e);
			gemGrower.OnLevelEditorInitItem (e);
		}

		public virtual void LevelEditorInitCover (Entity e)
		{
			reshuffleControl.OnLevelEditorInitCover (e);
			climbingGem.OnLevelEditorInitCover (e);
			levelEditor.OnLevelEditorInitCover (e);
		}

		/// <summary>
		/// Only the undo/redo brush feature is told that the editor level is ready.
		/// </summary>
		public virtual void LevelEditorLevelInitialized ()
		{
			undoRedoBrushes.OnLevelEditorLevelInitialized ();
		}

		/// <summary>
		/// Six features run after entities stop moving, the level editor first and the frame-rate
		/// integration last.
		/// </summary>
		public virtual void EntitiesSettled ()
		{
			levelEditor.OnEntitiesSettled ();
			climbingGem.OnEntitiesSettled ();
			gameplaySoundHooks.OnEntitiesSettled ();
			hints.OnEntitiesSettled ();
			gemGrower.OnEntitiesSettled ();
			switchcraftFrameRateServiceIntegration.OnEntitiesSettled ();
		}

		public virtual void LevelEditorEntityReplaced (Entity old, Entity newEntity)
		{
		}

		public virtual void LevelEditorBrushGroupSelected (BrushGroup brushGroup)
		{
		}

		/// <summary>
		/// Board backgrounds are drawn only by the bordered-background feature, using the given
		/// size and grid.
		/// </summary>
		public virtual void UpdateBoardBackgrounds (IntVector2 size, Grid grid)
		{
			backgroundWithBorder.OnUpdateBoardBackgrounds (size, grid);
		}

		/// <summary>
		/// Climbing gems and hints react before the gameplay flow counts the move.
		/// </summary>
		public virtual void MoveMade ()
		{
			climbingGem.OnMoveMade ();
			hints.OnMoveMade ();
			gameplayPuzzleCoreFlow.OnMoveMade ();
		}

		/// <summary>
		/// Five features write their data into the same Level object in this order; if two write
		/// the same data, the later call's value remains.
		/// </summary>
		public virtual void LevelEditorSerializeLevel (Level level)
		{
			spawner.OnLevelEditorSerializeLevel (level);
			preGameBoostersLevelSetup.OnLevelEditorSerializeLevel (level);
			fluidSpawnerReceiver.OnLevelEditorSerializeLevel (level);
			radiusDropItem.OnLevelEditorSerializeLevel (level);
			dropItem.OnLevelEditorSerializeLevel (level);
		}

		public virtual void LevelEditorInitAdditionalConfigViews (LevelEditorAdditionalConfigView configView)
		{
			colorReplacer.OnLevelEditorInitAdditionalConfigViews (configView);
			preGameBoostersLevelSetup.OnLevelEditorInitAdditionalConfigViews (configView);
			climbingGem.OnLevelEditorInitAdditionalConfigViews (configView);
			reshuffleControl.OnLevelEditorInitAdditionalConfigViews (configView);
		}

		/// <summary>
		/// Each trickling feature receives the flag only if its own flag is set. Here
		/// tricklingSystem runs before fluidTrickling, the reverse of LevelInitialized and
		/// LevelEnded.
		/// </summary>
		public virtual void EnableColorAssignment (bool enable)
		{
			if (features.tricklingSystem) {
				tricklingSystem.OnEnableColorAssignment (enable);
			}
			if (features.fluidTrickling) {
				fluidTrickling.OnEnableColorAssignment (enable);
			}
		}

		/// <summary>
		/// Both arguments default to false and reach each enabled trickling feature unchanged,
		/// tricklingSystem first.
		/// </summary>
		public virtual void Trickle (bool preventMatches = false, bool forceAssignColors = false)
		{
			if (features.tricklingSystem) {
				tricklingSystem.OnTrickle (preventMatches, forceAssignColors);
			}
			if (features.fluidTrickling) {
				fluidTrickling.OnTrickle (preventMatches, forceAssignColors);
			}
		}

		/// <summary>
		/// Direction math belongs to directionalTrickling alone; its result is returned as-is.
		/// </summary>
		public virtual Direction ComputeDirection (IntVector2 from, IntVector2 to)
		{
			return directionalTrickling.OnComputeDirection (from, to);
		}

		/// <summary>
		/// Input is handled only by the swapper.
		/// </summary>
		public virtual void ProcessInput ()
		{
			swapper.OnProcessInput ();
		}

		/// <summary>
		/// The swapper's list is returned directly, so the caller gets the same list object the
		/// swapper produced.
		/// </summary>
		public virtual List<Match> ProcessArrivingEntities (List<Entity> arrivingEntities)
		{
			return swapper.OnProcessArrivingEntities (arrivingEntities);
		}

		/// <summary>
		/// The confirmed direction goes to dropItem first, then to the enabled trickling features,
		/// and to radiusDropItem last.
		/// </summary>
		public virtual void ConfirmDirection (IntVector2 pos, Direction dir)
		{
			dropItem.OnConfirmDirection (pos, dir);
			if (features.tricklingSystem) {
				tricklingSystem.OnConfirmDirection (pos, dir);
			}
			if (features.fluidTrickling) {
				fluidTrickling.OnConfirmDirection (pos, dir);
			}
			radiusDropItem.OnConfirmDirection (pos, dir);
		}

		public virtual void LevelEditorRotateEntity (IntVector2 gridPosition)
		{
			directionalTrickling.OnLevelEditorRotateEntity (gridPosition);
		}

		public virtual void LevelEditorExtendAdditionalConfigView (LevelEditorAdditionalConfigView configView, VerticalLayoutGroup layout)
		{
			directionalTrickling.OnLevelEditorExtendAdditionalConfigView (configView, layout);
		}

		/// <summary>
		/// Both spawner features receive the same spawning-set list, the regular spawner first.
		/// </summary>
		public virtual void LevelEditorSpawningSetsChanged (List<SpawningSet> spawningSets)
		{
			spawner.OnLevelEditorSpawningSetsChanged (spawningSets);
			fluidSpawnerReceiver.OnLevelEditorSpawningSetsChanged (spawningSets);
		}

		public virtual void ShowEntityIsNotSwappableTo (Entity entity, IntVector2 to)
		{
		}

		/// <summary>
		/// Eight features can decorate a newly created view; they run in this order, so a later one
		/// sees any changes an earlier one made to the shared view.
		/// </summary>
		public virtual void EntityViewCreated (Entity e, EntityView view)
		{
			rainbow.OnEntityViewCreated (e, view);
			spawner.OnEntityViewCreated (e, view);
			fluidSpawnerReceiver.OnEntityViewCreated (e, view);
			climbingGem.OnEntityViewCreated (e, view);
			xBombGem.OnEntityViewCreated (e, view);
			swappableObjectiveRemover.OnEntityViewCreated (e, view);
			lineGem.OnEntityViewCreated (e, view);
			bombGem.OnEntityViewCreated (e, view);
		}

		/// <summary>
		/// Returns the loader's enumerator without stepping it; the caller drives it as a
		/// coroutine.
		/// </summary>
		public virtual IEnumerator PreloadAssetBundles (DownloadMonitor monitor)
		{
			return resourcesLoader.OnPreloadAssetBundles (monitor);
		}

		public virtual IEnumerator LoadAssets ()
		{
			return resourcesLoader.OnLoadAssets ();
		}

		/// <summary>
		/// Eleven features register the assets they want preloaded; pooling prewarm runs last,
		/// after all the others have registered.
		/// </summary>
		public virtual void RegisterAssetProxiesToPreload ()
		{
			swappableObjectiveRemover.OnRegisterAssetProxiesToPreload ();
			rainbow.OnRegisterAssetProxiesToPreload ();
			climbingGem.OnRegisterAssetProxiesToPreload ();
			gameplaySoundFeature.OnRegisterAssetProxiesToPreload ();
			tileDestroyBooster.OnRegisterAssetProxiesToPreload ();
			lineGem.OnRegisterAssetProxiesToPreload ();
			xBombGem.OnRegisterAssetProxiesToPreload ();
			colorReplacer.OnRegisterAssetProxiesToPreload ();
			gemGrower.OnRegisterAssetProxiesToPreload ();
			bombGem.OnRegisterAssetProxiesToPreload ();
			poolingPrewarm.OnRegisterAssetProxiesToPreload ();
		}

		/// <summary>
		/// The asset bundle manager factory comes only from the standard factory feature.
		/// </summary>
		public virtual IAssetBundleManagerFactory GetAssetBundleManagerFactory ()
		{
			return standardAssetBundleManagerFactory.OnGetAssetBundleManagerFactory ();
		}

		/// <summary>
		/// Hints and FPS tracking start before the gameplay flow, and the frame-rate integration
		/// starts last.
		/// </summary>
		public virtual void StartLevel ()
		{
			hints.OnStartLevel ();
			trackFps.OnStartLevel ();
			queueObjective.OnStartLevel ();
			gameplayPuzzleCoreFlow.OnStartLevel ();
			switchcraftFrameRateServiceIntegration.OnStartLevel ();
		}

		/// <summary>
		/// fluidTrickling is ended before tricklingSystem, each only if its flag is set; the
		/// remaining features follow in order, with the level editor last.
		/// </summary>
		public virtual void LevelEnded ()
		{
			if (features.fluidTrickling) {
				fluidTrickling.OnLevelEnded ();
			}
			if (features.tricklingSystem) {
				tricklingSystem.OnLevelEnded ();
			}
			doubleObjectiveRemoverGemPreGameBooster.OnLevelEnded ();
			reshuffleByReassigning.OnLevelEnded ();
			queueObjective.OnLevelEnded ();
			climbingGem.OnLevelEnded ();
			colorReplacer.OnLevelEnded ();
			swappableObjectiveRemover.OnLevelEnded ();
			gemGrower.OnLevelEnded ();
			swapper.OnLevelEnded ();
			switchcraftFrameRateServiceIntegration.OnLevelEnded ();
			unitTestGenerator.OnLevelEnded ();
			levelEditor.OnLevelEnded ();
		}

		/// <summary>
		/// All three log levels go only through switchcraftLogger; see also LogInfo and LogWarning.
		/// </summary>
		public virtual void LogError (string message)
		{
			switchcraftLogger.OnLogError (message);
		}

		/// <summary>
		/// Hidden shapes are set up before pooling prewarm runs once loading finishes.
		/// </summary>
		public virtual void AssetsLoaded ()
		{
			hiddenShape.OnAssetsLoaded ();
			poolingPrewarm.OnAssetsLoaded ();
		}

		/// <summary>
		/// The first of the three features that returns true has updated the objective; the others
		/// are not asked.
		/// </summary>
		public virtual bool LevelEditorUpdateAutoAmountObjective (Objective progressObjective)
		{
			return queueObjective.OnLevelEditorUpdateAutoAmountObjective (progressObjective) || spreadingField.OnLevelEditorUpdateAutoAmountObjective (progressObjective) || hiddenShape.OnLevelEditorUpdateAutoAmountObjective (progressObjective);
		}

		/// <summary>
		/// The JSON object and fromVersion go unchanged to the migration feature, which works on
		/// the JObject in place since nothing is returned.
		/// </summary>
		public virtual void MigrateLevelJson (JObject level, int fromVersion)
		{
			levelMigrations.OnMigrateLevelJson (level, fromVersion);
		}

		/// <summary>
		/// Object-level counterpart of MigrateLevelJson, handled by the same migration feature.
		/// </summary>
		public virtual void MigrateLevelObject (Level level, int fromVersion)
		{
			levelMigrations.OnMigrateLevelObject (level, fromVersion);
		}

		/// <summary>
		/// The reassigning reshuffle runs before the sound hooks, so the sound hooks receive the
		/// same matrix only after the reshuffle call has returned.
		/// </summary>
		public virtual void Reshuffle (Matrix<Entity> items)
		{
			reshuffleByReassigning.OnReshuffle (items);
			gameplaySoundHooks.OnReshuffle (items);
		}

		/// <summary>
		/// The fluid spawner is asked first and the regular spawner only if it returns null.
		/// Example: fluid returns null and spawner returns entity X, so X is returned; if fluid
		/// returns Y, spawner is never called.
		/// </summary>
		public virtual Entity SpawnDequeue (Entity entity)
		{
			return fluidSpawnerReceiver.OnSpawnDequeue (entity) ?? spawner.OnSpawnDequeue (entity);
		}

		/// <summary>
		/// Both spawner features add their findings to the same result object, fluid first.
		/// </summary>
		public virtual void ValidateLevel (Level level, Grid gridOfLevel, LevelValidationResult result)
		{
			fluidSpawnerReceiver.OnValidateLevel (level, gridOfLevel, result);
			spawner.OnValidateLevel (level, gridOfLevel, result);
		}

		/// <summary>
		/// Returns false without asking any feature and leaves position untouched, so callers see
		/// no deviating destination.
		/// </summary>
		public virtual bool ComputeDeviatingTricklingDestination (ref IntVector2 position, IntVector2 trickleDirection)
		{
			return false;
		}

		/// <summary>
		/// Returns false and leaves field unchanged; no feature provides a deviating origin.
		/// </summary>
		public virtual bool ComputeDeviatingTricklingOrigin (ref Entity field)
		{
			return false;
		}

		/// <summary>
		/// Always false; no feature reports deviated trickling.
		/// </summary>
		public virtual bool DeviatedTrickling (Entity e, Vector2 origin)
		{
			return false;
		}

		/// <summary>
		/// Hidden shapes, undo/redo and the level editor all react when painting ends; the separate
		/// LevelEditorPaintedEnded reaches only the level editor.
		/// </summary>
		public virtual void LevelEditorPaintEnded ()
		{
			hiddenShape.OnLevelEditorPaintEnded ();
			undoRedoBrushes.OnLevelEditorPaintEnded ();
			levelEditor.OnLevelEditorPaintedEnded ();
		}

		/// <summary>
		/// Only the queue objective may add padding, by working on the RectOffset it is given,
		/// since nothing is returned.
		/// </summary>
		public virtual void AppendBoardPadding (RectOffset rectOffset)
		{
			queueObjective.OnAppendBoardPadding (rectOffset);
		}

		public virtual void FocusedCameraOnBoard ()
		{
			queueObjective.OnFocusedCameraOnBoard ();
		}

		/// <summary>
		/// Touches go only to the tile-destroy booster, with the grid position.
		/// </summary>
		public virtual void Touch (IntVector2 position)
		{
			tileDestroyBooster.OnTouch (position);
		}

		/// <summary>
		/// Returns false without asking any feature.
		/// </summary>
		public virtual bool CannotBeHit (Entity subject, Match match)
		{
			return false;
		}

		/// <summary>
		/// The gameplay flow's answer is returned as the result of the purchase.
		/// </summary>
		public virtual bool BuyBooster (Booster booster)
		{
			return gameplayPuzzleCoreFlow.OnBuyBooster (booster);
		}

		public virtual void PlaySound (Sound sound)
		{
			gameplaySoundFeature.OnPlaySound (sound);
		}

		/// <summary>
		/// Both spawner features start spawning for the subject, the regular spawner first.
		/// </summary>
		public virtual void StartSpawning (Entity subject)
		{
			spawner.OnStartSpawning (subject);
			fluidSpawnerReceiver.OnStartSpawning (subject);
		}

		/// <summary>
		/// Only climbing gems can accept a color change; their answer is returned.
		/// </summary>
		public virtual bool EntityChangeColor (Entity target, EntityColor colorToReplace)
		{
			return climbingGem.OnEntityChangeColor (target, colorToReplace);
		}

		/// <summary>
		/// LastHurrah and LastHurrahEngine both come from switchCraftLastHurrah but call different
		/// methods, and each returned enumerator is left for the caller to run.
		/// </summary>
		public virtual IEnumerator LastHurrah ()
		{
			return switchCraftLastHurrah.OnLastHurrah ();
		}

		/// <summary>
		/// Eight features are asked in turn to fill the shared targets; the first that returns true
		/// ends the chain, so later features do not add to the targets.
		/// </summary>
		public virtual bool FillTargetsForSpecialObjective (SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
		{
			return climbingGem.OnFillTargetsForSpecialObjective (targets, org, objective) || radiusDropItem.OnFillTargetsForSpecialObjective (targets, org, objective) || swappableObjectiveRemover.OnFillTargetsForSpecialObjective (targets, org, objective) || gemGrower.OnFillTargetsForSpecialObjective (targets, org, objective) || spreadingField.OnFillTargetsForSpecialObjective (targets, org, objective) || hiddenShape.OnFillTargetsForSpecialObjective (targets, org, objective) || queueObjective.OnFillTargetsForSpecialObjective (targets, org, objective) || dropItem.OnFillTargetsForSpecialObjective (targets, org, objective);
		}

		/// <summary>
		/// Only the swappable trickling blocker can veto a spawn entry.
		/// </summary>
		public virtual bool ShouldEntryNotSpawn (SpawningSet.Entry entry)
		{
			return swappableTricklingBlocker.OnShouldEntryNotSpawn (entry);
		}

		/// <summary>
		/// The supergem for a last-hurrah step is built by the match dispatcher from the previous
		/// entity.
		/// </summary>
		public virtual Entity CreateLastHurrahSupergem (Entity previousEntity)
		{
			return switchcraftMatchDispatcher.OnCreateLastHurrahSupergem (previousEntity);
		}

		public virtual void LevelEditorPaintedEnded ()
		{
			levelEditor.OnLevelEditorPaintedEnded ();
		}

		public virtual IEnumerator LastHurrahEngine ()
		{
			return switchCraftLastHurrah.OnLastHurrahEngine ();
		}

		public virtual void LogInfo (string message)
		{
			switchcraftLogger.OnLogInfo (message);
		}

		public virtual void LogWarning (string message)
		{
			switchcraftLogger.OnLogWarning (message);
		}

		public virtual void BoosterUsed (Booster booster)
		{
			gameplayPuzzleCoreFlow.OnBoosterUsed (booster);
		}

		public virtual void LevelEditorInitialized ()
		{
			gameplaySoundFeature.OnLevelEditorInitialized ();
		}

		/// <summary>
		/// The last-hurrah feature gets the supergem array before directional trickling does.
		/// </summary>
		public virtual void LastHurrahRound (Entity[] superGems)
		{
			switchCraftLastHurrah.OnLastHurrahRound (superGems);
			directionalTrickling.OnLastHurrahRound (superGems);
		}

		/// <summary>
		/// The level editor gets the first chance to handle an exception; the event-stream uploader
		/// is asked only if the editor returns false.
		/// </summary>
		public virtual bool HandleException (Exception exception)
		{
			return levelEditor.OnHandleException (exception) || switchCraftEventStreamUploader.OnHandleException (exception);
		}

		public virtual void LevelEditorUpdateEntityPosition (Entity entity, IntVector2 oldPos)
		{
			hiddenShape.OnLevelEditorUpdateEntityPosition (entity, oldPos);
		}

		/// <summary>
		/// ContinueWith links the three boosters' enumerators into one, in the order rainbow,
		/// line-and-bomb, double objective remover. The lambdas mean the later boosters'
		/// OnActivatePreGameBooster calls happen only when ContinueWith invokes them, not when this
		/// method returns.
		/// </summary>
		public virtual IEnumerator ActivatePreGameBooster (Booster booster)
		{
			return rainbowPreGameBooster.OnActivatePreGameBooster (booster).ContinueWith (() => {
				return lineAndBombPreGameBooster.OnActivatePreGameBooster (booster);
			}).ContinueWith (() => {
				return doubleObjectiveRemoverGemPreGameBooster.OnActivatePreGameBooster (booster);
			});
		}

		/// <summary>
		/// Swaps are reported only to the unit test generator.
		/// </summary>
		public virtual void Swap (Entity a, Entity b)
		{
			unitTestGenerator.OnSwap (a, b);
		}

		public virtual void LevelEditorStartPlaying ()
		{
			unitTestGenerator.OnLevelEditorStartPlaying ();
		}

		/// <summary>
		/// Spawn position checks for boosters are answered only by the pre-game booster level
		/// setup.
		/// </summary>
		public virtual bool IsValidSpawnPositionForBooster (IntVector2 position)
		{
			return preGameBoostersLevelSetup.OnIsValidSpawnPositionForBooster (position);
		}

		/// <summary>
		/// All three boosters get the same list; if they append, types appear as rainbow, double
		/// objective remover, line-and-bomb, an order that differs from ActivatePreGameBooster.
		/// </summary>
		public virtual void FetchPreGameBoosterTypes (List<string> boosterTypes)
		{
			rainbowPreGameBooster.OnFetchPreGameBoosterTypes (boosterTypes);
			doubleObjectiveRemoverGemPreGameBooster.OnFetchPreGameBoosterTypes (boosterTypes);
			lineAndBombPreGameBooster.OnFetchPreGameBoosterTypes (boosterTypes);
		}

		/// <summary>
		/// The count comes from the double objective remover booster alone, based on whether the
		/// combo is an org-org combo.
		/// </summary>
		public virtual int GetExtraSwappableObjectiveRemoversToSpawn (bool isOrgOrgCombo)
		{
			return doubleObjectiveRemoverGemPreGameBooster.OnGetExtraSwappableObjectiveRemoversToSpawn (isOrgOrgCombo);
		}

		/// <summary>
		/// Only the queue objective decides whether an entity fulfills a self-managed objective.
		/// </summary>
		public virtual bool IsEntityFulfillingSelfManagedObjective (Entity entity)
		{
			return queueObjective.OnIsEntityFulfillingSelfManagedObjective (entity);
		}

		/// <summary>
		/// Clearing a pooled view is handled only by hints.
		/// </summary>
		public virtual void ClearPoolableView (IPoolableView poolableView)
		{
			hints.OnClearPoolableView (poolableView);
		}
	}
}
