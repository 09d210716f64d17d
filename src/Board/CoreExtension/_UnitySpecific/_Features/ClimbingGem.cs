/*
 * Climbing gems are items that work their way up the board after each settle, swapping with
 * ordinary gems, until they leave through the top of their column or through a target cover;
 * leaving either loses the level or costs the player moves. OnEntitiesSettled first moves the
 * existing climbing gems and then lets spawner covers convert nearby gems into new ones, and both
 * steps do nothing once the round stops playing. The spawner and target lists come from covers
 * typed by OnInitCover and are reset in OnLevelEnded. Each gem keeps its config index, banked
 * moves and last moved turn on its own climbingGem data.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;

namespace PuzzleCore
{
    public class ClimbingGem : Feature
    {
        [Inject] Grid grid;
        [Inject] Pool pool;
        [Inject] Swapper swapper;
        [Inject] ExecuteMoveController executeMoveController;
        [Inject] Round round;
        [Inject] ViewFactory viewFactory;
        [Inject] DelayedActionSystem delayedActionSystem;
        [Inject] Sounds sounds;
        [Inject] Configuration configuration;
        [Inject] Events events;
        [Inject] IMovesView movesView;

        #region Unusual file location workaround
        [Inject] LevelEditorViewConfig levelEditorViewConfig;
        [Inject] BoardView boardView;
        #endregion

        /// <summary>
        /// Effects loaded by OnRegisterAssetProxiesToPreload. The spawn effect is attached to each
        /// new climbing gem, and the damage effect shows the lost moves when a gem escapes.
        /// </summary>
        AssetProxy<GameObject> climbingGemSpawnPrefab;
        AssetProxy<GameObject> climbingGemDamagePrefab;

        /// <summary>
        /// Spawner and target covers, filled by OnLevelInitialized. When targets is empty, gems
        /// leave through the top of their column instead of through a target.
        /// </summary>
        List<Entity> spawners = new List<Entity>();
        List<Entity> targets = new List<Entity>();
        /// <summary>
        /// Scratch list rebuilt on each spawn pass. Spawners are popped from it at random until the
        /// spawn budget or the board cap runs out.
        /// </summary>
        List<Entity> spawnersActiveThisMove = new List<Entity>();

        /// <summary>
        /// Turn of the last successful conversion, or -1 when none has happened, so a second settle
        /// in the same turn spawns nothing.
        /// </summary>
        int spawnedLastTurn = -1;

        /// <summary>
        /// Shared buffer that GetPossibleNextMoves clears and refills. Its contents are only valid
        /// until the next call.
        /// </summary>
        List<IntVector2> climbDirections = new List<IntVector2>();

        /// <summary>
        /// Sprite indices for the two cover kinds. The level editor picks the same indices from the
        /// spawner prefab's sprite list.
        /// </summary>
        const int SPAWNER_INDEX = 0;
        const int TARGET_INDEX = 1;

        public ClimbingGemConfig[] Configs
        {
            get
            {
                return configuration.core.ClimbingGems;
            }
        }

        public ClimbingGemAnimationConfig AnimationConfig
        {
            get
            {
                return configuration.core.animations.climbingGem;
            }
        }

        public float LinearTimePerUnit
        {
            get
            {
                return configuration.core.animations.moveSystem.linearTimePerUnit;
            }
        }

        /// <summary>
        /// The configIndex parsed from the entity's configuration string selects the entry, so it
        /// must be in range of the configured array.
        /// </summary>
        public ClimbingGemConfig GetConfig(Entity e)
        {
            return Configs[e.climbingGem.configIndex];
        }

        public void OnRegisterAssetProxiesToPreload()
        {
            climbingGemSpawnPrefab = AssetLoader.LoadLater("FX/fx_climbinggem_spawn");
            climbingGemDamagePrefab = AssetLoader.LoadLater("FX/fx_climber_damage");

            foreach (var config in Configs)
            {
                // load all climbing gem assets
                var assetName = "Entities/" + config.assetId;
                AssetLoader.LoadLater<GameObject>(assetName);
            }
        }

        /// <summary>
        /// OnInitCover must already have run, because the covers are found by the type strings it
        /// assigns.
        /// </summary>
        public void OnLevelInitialized()
        {
            spawners = grid.covers.Find(IsClimbingGemSpawner);
            targets = grid.covers.Find(IsClimbingGemTarget);
        }

        public void OnLevelEnded()
        {
            spawners.Clear();
            targets.Clear();
            spawnersActiveThisMove.Clear();
            spawnedLastTurn = -1;
        }

        /// <summary>
        /// Both placed items and converted gems pass through here. ConvertToClimbingGem hands over
        /// the spawner's configuration string, which supplies hit points and the config index.
        /// </summary>
        public void OnInitItem(Entity e)
        {
            if (e.definition == "C")
            {
                var splittedConfiguration = e.SplitConfiguration();
                e.hitpoints = e.ParseHitPointsFromSplitConfig(splittedConfiguration);
                // A gem that already has a real color keeps it. This lets a converted gem keep its
                // original color, since spawner brushes store color 0.
                if (!e.color.IsActualColor())
                {
                    e.color = e.ParseColorFromSplitConfig(splittedConfiguration);
                }
                e.spriteIndex = (int)e.color;
                e.climbingGem.configIndex = e.ParseConfigIndexFromSplitConfig(splittedConfiguration);
                var config = GetConfig(e);

                e.prefab = config.assetId;
                e.type = "ClimbingGem";

                // Gems whose config takes damage only from super gems are excluded from matches.
                e.matchable = !config.onlySuperGemDamage;
                e.swappable = true;
                e.trickling = true;
                e.completeObjectiveCondition = CompleteObjectiveCondition.Destroy;
                e.reshuffle.allowed = false;

                // Starting the idle count at the current turn means the gem waits the full
                // idleTurns before it earns its first moves.
                e.climbingGem.lastMovedTurn = round.turn;

                e.dissolveDuration = AnimationConfig.dissolveDuration;
            }
        }

        /// <summary>
        /// Spawners and targets share the config-index format. Both block the cell and cannot be
        /// hit or destroyed, so they stay for the whole level.
        /// </summary>
        public void OnInitCover(Entity e)
        {
            if (e.definition == "&" || e.definition == "£")
            {
                e.climbingGem.configIndex = e.ParseConfigIndexFromSplitConfig(e.SplitConfiguration());

                if (e.definition == "&")
                {
                    e.type = "ClimbingGemSpawner";
                    e.spriteIndex = SPAWNER_INDEX;
                }

                if (e.definition == "£")
                {
                    e.type = "ClimbingGemTarget";
                    e.spriteIndex = TARGET_INDEX;
                }

                e.blocking = true;
                e.hitable = false;
                e.destructable = false;
            }
        }

        public void OnEntityViewCreated(Entity e, EntityView view)
        {
            if (e.type == "ClimbingGem")
            {
                view.SetIdleAnimation("climbing_gem_idle");
            }
        }

        /// <summary>
        /// Hit points have already been reduced by the time this runs, so zero or fewer picks the
        /// death animation.
        /// </summary>
        public void OnHit(Entity e)
        {
            if (IsClimbingGem(e))
            {
                if (e.hitpoints > 0)
                {
                    e.PlayAnimationIfPossible("climbing_gem_hit");
                }
                else
                {
                    e.PlayAnimationIfPossible("climbing_gem_death");
                }
            }
        }

        public void OnMoveMade()
        {
        }

        public void OnEntitiesSettled()
        {
            TryMoveClimbingGems();
            TrySpawnNewClimbingGems();
        }

        /// <summary>
        /// Rows are scanned from the top row down. Gems nearer the top move first and can clear the
        /// way for gems below them in the same pass.
        /// </summary>
        void TryMoveClimbingGems()
        {
            for (int y = grid.size.y - 1; y >= 0; y--)
            {
                for (int x = 0; x < grid.size.x; x++)
                {
                    var position = new IntVector2(x, y);
                    var climbingGem = grid.GetItemIfValid(position);
                    if (IsClimbingGem(climbingGem))
                    {
                        // Example: with idleTurns 2 and lastMovedTurn 5, moves are granted on turn
                        // 8. The gain of movesDistance is added to any moves still banked.
                        if (round.turn > climbingGem.climbingGem.lastMovedTurn + GetConfig(climbingGem).idleTurns)
                        {
                            climbingGem.climbingGem.moves += GetConfig(climbingGem).movesDistance;
                            climbingGem.climbingGem.lastMovedTurn = round.turn;
                        }

                        if (climbingGem.climbingGem.moves > 0)
                        {
                            TryMoveClimbingGem(climbingGem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaving is tried first. A gem only swaps upward when it has no way off the board this
        /// step.
        /// </summary>
        void TryMoveClimbingGem(Entity climbingGem)
        {
            IntVector2 exitPoint;
            var leaving = TryLeavingTheBoard(climbingGem, out exitPoint);

            if (leaving)
            {
                HandleClimbingGemLeavingBoard(climbingGem, exitPoint);
            }
            else
            {
                TrySwappingWithGemAbove(climbingGem);
            }
        }

        /// <summary>
        /// With instantKill, the round stops and all moves are marked used, and LevelLost fires
        /// after a short delay. Otherwise the penalty moves are added to movesMade, capped at
        /// availableMoves. For example, 18 made, 20 available and damage 3 gives 20. The moves
        /// display refreshes once the flying label finishes.
        /// </summary>
        protected void HandleClimbingGemLeavingBoard(Entity climbingGem, IntVector2 exitPoint)
        {
            var config = GetConfig(climbingGem);

            if (config.instantKill)
            {
                round.playing = false;
                round.movesMade = round.availableMoves;

                delayedActionSystem.After(0.6f, () =>
                {
                    events.LevelLost();
                });
            }
            else if (config.playerMovesDamage > 0)
            {
                round.movesMade = Mathf.Min(round.movesMade + config.playerMovesDamage, round.availableMoves);
                var fx = viewFactory.ShowFxAtPosition(climbingGemDamagePrefab, exitPoint);
                var fxDuration = 0f;

                // When no effect is created, fxDuration stays 0 and the moves refresh on the next
                // delayed tick.
                if (fx != null)
                {
                    var motion = fx.LoadOrCreateMotion(movesView.GetBoardPosition(), AnimationConfig.flyingDamageLabelDelay);
                    var label = fx.GetComponentInChildren<TextMeshProUGUI>();

                    label.text = "-" + config.playerMovesDamage;
                    fxDuration = motion.Duration;
                }

                delayedActionSystem.After(fxDuration, () =>
                {
                    round.ShowMoves();
                });
            }
        }

        /// <summary>
        /// Every cell above the gem in its column must hold an empty field or a spawner. If so, the
        /// exit offset stays zero, so the exit point is the gem's own cell.
        /// </summary>
        bool CanLeaveViaBoard(Entity climbingGem, out IntVector2 exitPoint)
        {
            exitPoint = IntVector2.zero;

            var canLeaveViaBoard = true;
            var currentPosition = climbingGem.gridPosition;

            for (int y = currentPosition.y + 1; y < grid.size.y; y++)
            {
                var checkPosition = new IntVector2(currentPosition.x, y);
                var checkEntity = grid.GetLowestEntityIfValid(checkPosition);

                if (!checkEntity.IsEmptyField() && !checkEntity.IsSpawner())
                {
                    exitPoint = checkPosition;
                    canLeaveViaBoard = false;
                    break;
                }
            }

            return canLeaveViaBoard;
        }

        /// <summary>
        /// Only the three cells above the gem are checked, straight up first and then the diagonals
        /// in random order. The out value is the offset to the target, not an absolute position.
        /// </summary>
        bool CanLeaveViaTarget(Entity climbingGem, out IntVector2 exitPoint)
        {
            exitPoint = IntVector2.zero;
            var canLeaveViaTarget = false;

            var climbDirections = new List<IntVector2>();
            GoAboveOrRandom(climbDirections);

            foreach (var offset in climbDirections)
            {
                var check = grid.GetCoverIfValid(climbingGem.gridPosition + offset);
                if (IsClimbingGemTarget(check))
                {
                    exitPoint = offset;
                    canLeaveViaTarget = true;
                    break;
                }
            }

            return canLeaveViaTarget;
        }

        /// <summary>
        /// Without targets, leaving is decided by the column; with targets, by an adjacent target.
        /// A successful exit removes the entity from the pool at once. The view then slides toward
        /// the exit and one cell beyond over four units of move time, shrinks, and is destroyed
        /// after that delay.
        /// </summary>
        bool TryLeavingTheBoard(Entity climbingGem, out IntVector2 exitPoint)
        {
            exitPoint = IntVector2.zero;
            IntVector2 exitPointOffset;
            bool canLeave;

            if (targets.Count == 0)
            {
                canLeave = CanLeaveViaBoard(climbingGem, out exitPointOffset);
            }
            else
            {
                canLeave = CanLeaveViaTarget(climbingGem, out exitPointOffset);
            }

            if (canLeave)
            {
                pool.DestroyEntity(climbingGem);
                exitPoint = climbingGem.gridPosition + exitPointOffset;

                if(climbingGem.view != null)
                {
                    var delay = 4 * LinearTimePerUnit;
                    var view = climbingGem.view;

                    view.transform.DOLocalMove(exitPointOffset + Vector2.up, delay).SetRelative(true);

                    var flightView = view.GetComponent<ClimbingGemView>();

                    if (flightView != null)
                    {
                        flightView.ScaleDown(delay);
                    }

                    delayedActionSystem.After(delay, () =>
                    {
                        Obj.Destroy(view);
                    });

                    sounds.climbingGemLeaving.Play();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// When a target lies in another column, the first choice is the diagonal toward it, then
        /// straight up, then the diagonal away. Example: a target 3 columns to the right gives
        /// (1,1), (0,1), (-1,1). Straight above the gem, or with no target, the order comes from
        /// GoAboveOrRandom.
        /// </summary>
        List<IntVector2> GetPossibleNextMoves(Entity climbingGem, Entity target)
        {
            climbDirections.Clear();

            if (target != null)
            {
                var relativePosition = target.gridPosition - climbingGem.gridPosition;
                if (relativePosition.x != 0)
                {
                    climbDirections.Add(new IntVector2(Math.Sign(relativePosition.x), 1));
                    climbDirections.Add(IntVector2.up);
                    climbDirections.Add(new IntVector2(-Math.Sign(relativePosition.x), 1));
                }
                else
                {
                    GoAboveOrRandom(climbDirections);
                }
            }
            else
            {
                GoAboveOrRandom(climbDirections);
            }

            return climbDirections;
        }

        /// <summary>
        /// Straight up always comes first. A coin flip from LogicRandom decides which diagonal is
        /// tried second.
        /// </summary>
        void GoAboveOrRandom(List<IntVector2> climbDirections)
        {
            var randomDirection = LogicRandom.Range(0f, 1f) > 0.5f ? 1 : -1;

            climbDirections.Add(IntVector2.up);
            climbDirections.Add(new IntVector2(randomDirection, 1));
            climbDirections.Add(new IntVector2(-randomDirection, 1));
        }

        /// <summary>
        /// Directions are tried in order, and the gem swaps with the first ordinary item that the
        /// swapper allows. A climbing gem in a candidate cell triggers a scan up that column for a
        /// climbing gem that is still moving. If one is found, the search stops without spending a
        /// move, so the gem keeps its banked moves for a later settle.
        /// </summary>
        void TrySwappingWithGemAbove(Entity climbingGem)
        {
            if (!round.playing)
            {
                return;
            }

            var target = GetClosestTarget(climbingGem);

            var climbDirections = GetPossibleNextMoves(climbingGem, target);
            var currentPosition = climbingGem.gridPosition;
            var swapWithClimbingGem = false;

            for (int i = 0; i < climbDirections.Count; i++)
            {
                var checkPosition = currentPosition + climbDirections[i];

                if (grid.IsValidPosition(checkPosition))
                {
                    var climbCheckEntity = grid.GetItem(checkPosition);
                    var climbCheckField = grid.GetField(checkPosition);
                    var swapWithGem = IsClimbingGem(climbCheckEntity);

                    if (!swapWithGem && climbCheckEntity != null && swapper.IsSwappable(climbingGem, climbCheckEntity, climbCheckField))
                    {
                        // Both entities move to each other's cells, so the grid stays consistent
                        // without a separate swap call.
                        climbingGem.Move(currentPosition, checkPosition);
                        climbCheckEntity.Move(checkPosition, currentPosition);

                        sounds.climbingGemMoving.Play();
                        break;
                    }
                    else if(swapWithGem)
                    {
                        while (checkPosition.y < grid.size.y)
                        {
                            climbCheckEntity = grid.GetItem(checkPosition);
                            if(IsClimbingGem(climbCheckEntity) && climbCheckEntity.move.active)
                            {
                                swapWithClimbingGem = true;
                                break;
                            }
                            checkPosition.y++; 
                        }

                        if (swapWithClimbingGem)
                        {
                            break;
                        }
                    }
                }
            }

            // A move is spent after a successful swap and also when no direction worked, which
            // keeps a stuck gem from holding moves it cannot use.
            if (!swapWithClimbingGem)
            {
                climbingGem.climbingGem.moves--;
            }
        }

        /// <summary>
        /// Straight-line distance in grid units decides. On a tie, the target listed first wins.
        /// </summary>
        Entity GetClosestTarget(Entity climbingGem)
        {
            Entity closestTarget = null;
            float closestDistance = float.MaxValue;

            foreach (var target in targets)
            {
                float distanceToTarget = Vector3.Distance(target.gridPosition, climbingGem.gridPosition);
                if (closestTarget == null || distanceToTarget < closestDistance)
                {
                    closestDistance = distanceToTarget;
                    closestTarget = target;
                }
            }

            return closestTarget;
        }

        /// <summary>
        /// Runs at most once per turn. The level's maxSpawn sets how many conversions a single pass
        /// may make, and 0 or less turns spawning off.
        /// </summary>
        void TrySpawnNewClimbingGems()
        {
            if (!round.playing || spawnedLastTurn == round.turn)
            {
                return;
            }

            var countToSpawn = round.currentLevel.climbingGemConfig.maxSpawn;

            if (countToSpawn <= 0)
            {
                return;
            }

            // Only spawners that have a convertible gem at this moment enter the random draw.
            spawnersActiveThisMove.Clear();

            foreach (var spawner in spawners)
            {
                if (GetGemToConvert(spawner) != null)
                {
                    spawnersActiveThisMove.Add(spawner);
                }
            }

            while (spawnersActiveThisMove.Count > 0 && countToSpawn > 0 && !MaxOnBoardReached())
            {
                var spawner = spawnersActiveThisMove.PopRandom();

                // A popped spawner is skipped for good in this pass, so the loop still ends even
                // when every spawner is capped.
                if (GetConfig(spawner).capSpawingWithObjective && DidSpawnEnoughToReachObjective())
                {
                    continue;
                }

                // The gem is looked up again because conversions earlier in this loop may have
                // changed the cells near this spawner.
                var gemToConvert = GetGemToConvert(spawner);
                if (gemToConvert != null)
                {
                    ConvertToClimbingGem(gemToConvert, spawner);
                    countToSpawn--;
                    spawnedLastTurn = round.turn;
                }
            }
        }

        /// <summary>
        /// Only the first ClimbingGem objective counts. Example: 5 needed with 5 already on the
        /// board returns true. With no such objective, spawning is never capped here.
        /// </summary>
        bool DidSpawnEnoughToReachObjective()
        {
            foreach (var objective in round.objectiveProgress)
            {
                if (objective.type == "ClimbingGem")
                {
                    var currentClimbingGems = grid.CountEntitiesOfType("ClimbingGem", Layer.Item);
                    var missingToFinish = objective.NeededAmountActual - currentClimbingGems;
                    return missingToFinish <= 0;
                }
            }
            return false;
        }

        /// <summary>
        /// A maxOnBoard of 0 or less means no limit on climbing gems present at once.
        /// </summary>
        bool MaxOnBoardReached()
        {
            if (round.currentLevel.climbingGemConfig.maxOnBoard <= 0)
            {
                return false;
            }
            else
            {
                var currentOnBoard = grid.CountEntitiesOfType("ClimbingGem", Layer.Item);
                return currentOnBoard >= round.currentLevel.climbingGemConfig.maxOnBoard;
            }
        }

        /// <summary>
        /// The spawner is a cover, so the item in its own cell is checked first. The result must be
        /// a plain gem that can still interact, otherwise null.
        /// </summary>
        Entity GetGemToConvert(Entity climbingGemSpawner)
        {
            // first gem above the spawner
            var gemToConvert = grid.GetItem(climbingGemSpawner.gridPosition);

            if (gemToConvert.IsNullOrEmptyField())
            {
                // second gem above the spawner if the one above is empty or doesn't exist
                gemToConvert = grid.GetItem(climbingGemSpawner.gridPosition + IntVector2.up);
            }

            if (gemToConvert.IsGem() && gemToConvert.canInteract)
            {
                return gemToConvert;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The existing entity is reused, so its grid position stays the same. It takes the
        /// spawner's climbingGem data and configuration string, then OnInitItem sets it up as a
        /// climbing gem.
        /// </summary>
        void ConvertToClimbingGem(Entity gem, Entity spawner)
        {
            gem.DestroyViewIfExisting();
            gem.view = null;
            gem.prefab = null;
            gem.definition = "C";
            gem.climbingGem = spawner.climbingGem;
            gem.configuration = spawner.configuration;

            OnInitItem(gem);

            viewFactory.Create(gem);

            // The new view starts one cell below its target and rises into place over one unit of
            // move time, so it appears to emerge from the spawner.
            if (gem.view != null)
            {
                var currentPosition = gem.move.target;
                Obj.CreateGameObject(climbingGemSpawnPrefab, gem.view.gameObject, Vector3.zero);

                gem.view.transform.localPosition = currentPosition + Vector2.down;
                gem.view.transform.DOLocalMoveY(gem.move.target.y, LinearTimePerUnit);
                sounds.climbingGemSpawning.Play();
            }
        }

        bool IsClimbingGem(Entity e)
        {
            return e != null && e.type == "ClimbingGem";
        }

        bool IsClimbingGemSpawner(Entity e)
        {
            return e != null && e.type == "ClimbingGemSpawner";
        }

        bool IsClimbingGemTarget(Entity e)
        {
            return e != null && e.type == "ClimbingGemTarget";
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(new Objective { type = "ClimbingGem", color = EntityColor.Random });
        }

        /// <summary>
        /// A brush group is built for each config index that has both a gameplay config and an
        /// editor view config. Item brushes use colors 1 and up, one per sprite, and the spawner
        /// and target brushes store color 0.
        /// </summary>
        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            #region ClimbingGem
            for (int configIndex = 0; configIndex < Configs.Length && configIndex < levelEditorViewConfig.climbingGem.Length; configIndex++)
            {
                var brushes = new List<ABrush>();
                var configView = levelEditorViewConfig.climbingGem[configIndex];
                var sprites = configView.spriteView.sprites;
                var config = Configs[configIndex];
                var hitPoints = config.hitpoints;

                for (int i = 0; i < sprites.Length; i++)
                {
                    int color = i + 1;
                    brushes.Add(new SimpleBrush(Layer.Item, "ClimbingGem", "C", EntityExtensions.FormatColorHpConfigConfiguration(color, hitPoints, configIndex), sprites[i], false, Gem.GetGemFilterRules()));
                }

                var spawnerSprites = configView.spawnerPrefab.GetComponent<SpriteView>().sprites;
                
                AddSpawnerBrush(brushes, "ClimbingGemSpawner", "&", hitPoints, configIndex, spawnerSprites[SPAWNER_INDEX]);
                AddSpawnerBrush(brushes, "ClimbingGemTarget", "£", hitPoints, configIndex, spawnerSprites[TARGET_INDEX]);

                var climbingGemBrushGroup = new BrushGroup("ClimbingGem BrushGroup", sprites[0], brushes);
                brushGroups.Add(climbingGemBrushGroup);
            }
            #endregion
        }

        /// <summary>
        /// Any existing view is replaced with the spawner prefab of the cover's config, so spawners
        /// and targets show their own art in the editor.
        /// </summary>
        public void OnLevelEditorInitCover(Entity e)
        {
            if (e.definition == "&" || e.definition == "£")
            {
                if (e.view)
                {
                    e.view.Destroy();
                }
                
                int configIndex = e.ParseConfigIndexFromSplitConfig(e.SplitConfiguration());
                e.view = Obj.Create<EntityView>(levelEditorViewConfig.climbingGem[configIndex].spawnerPrefab, boardView, e.position);
                
                e.view.entity = e;
            }
        }

        /// <summary>
        /// Exposes the integer settings of the level's climbing gem config, such as maxSpawn and
        /// maxOnBoard, as editor fields.
        /// </summary>
        public void OnLevelEditorInitAdditionalConfigViews(LevelEditorAdditionalConfigView configView)
        {
            var climbingGemConfigView = configView.CreateVerticalGroup(null, "ClimbingGem");
            configView.AddIntegerFieldsFromConfig(round.currentLevel.climbingGemConfig, climbingGemConfigView);
        }

        void AddSpawnerBrush(List<ABrush> brushes, string type, string def, int hitPoints, int index, Sprite sprite)
        {
            brushes.Add(new SimpleBrush(Layer.Cover, type, def, EntityExtensions.FormatColorHpConfigConfiguration(0, hitPoints, index), sprite));
        }

        /// <summary>
        /// Returning true marks the color change as handled. The view is rebuilt from the config's
        /// asset so it shows the new color.
        /// </summary>
        public bool OnEntityChangeColor(Entity target, EntityColor colorToReplace)
        {
            if (target.type == "ClimbingGem")
            {
                target.prefab = GetConfig(target).assetId;
                target.view.DestroyView();
                target.view = null;
                viewFactory.Create(target);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds climbing gems as ordered targets, from the top row down and left to right within a
        /// row. The return value says whether this objective type was handled here.
        /// </summary>
        public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {
            if(objective.type == "ClimbingGem")
            {
                targets.isOrdered = true;

                for (int y = grid.size.y - 1; y > -1; y--)
                {
                    for (int x = 0; x < grid.size.x; x++)
                    {
                        var item = grid.GetItem(x, y);
                        if (item != null && item.type == "ClimbingGem")
                        {
                            targets.Add(item);
                        }
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
