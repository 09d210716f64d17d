/*
 * Runs an objective made of successive queues of coloured items that must be cleared in order. At
 * level start, the config's comma-separated lengths and spawning-set numbers become queue data.
 * Each queue is then filled with display entities picked from a level spawning set, and OnHit
 * steps through them when a destroyed entity matches the next item's colour. Finishing a queue
 * raises the objective count and, after animation delays, builds the next queue until none remain.
 * Booster-targeting hooks steer hits toward the next colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PuzzleCore;
using Alsanor.Coroutines;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable 649

namespace PuzzleCore
{
    public class QueueObjective : Feature
    {
        public const string objectiveType = "QueueObjective";
        /// <summary>
        /// These are prefab proxies; OnFocusedCameraOnBoard creates the view only once
        /// queueObjectiveViewAsset.asset is non-null.
        /// </summary>
        readonly AssetProxy<QueueObjectiveView> queueObjectiveViewAsset = AssetLoader.LoadLater<QueueObjectiveView>("Objective/QueueObjectiveView", ".prefab");
        readonly AssetProxy<FlyUpView> flyUpView = AssetLoader.LoadLater<FlyUpView>("FX/FlyUp", ".prefab");
        
        [Inject]
        Round round;
        [Inject]
        Events events;
        [Inject]
        ViewFactory viewFactory;
        [Inject]
        BoardView boardView;
        [Inject]
        LevelEditor levelEditor;
        [Inject]
        DelayedActionSystem delayedActionSystem;
        [Inject]
        Configuration configuration;
        [Inject]
        Pool pool;
        [Inject]
        HitEntity hitEntity;

        public QueueObjectiveAnimationConfig animationConfig;

        Objective objective;
        QueueObjectiveConfig config;
        /// <summary>
        /// Holds one entry per queue; objective.currentAmount indexes the queue in play.
        /// </summary>
        List<QueueData> queues = new List<QueueData>();
        /// <summary>
        /// Items of the queue in play, in the order they must be matched.
        /// </summary>
        List<QueueItemData> currentQueueItems = new List<QueueItemData>();
        /// <summary>
        /// Index of the next item to match; reaching Count means the queue is finished.
        /// </summary>
        int queueItemProgress;
        /// <summary>
        /// Id of the last match that delivered an item. Hits from that match or an older one are
        /// ignored, so one match delivers at most one item.
        /// </summary>
        int lastHandledMatchid;

        public struct QueueItemData
        {
            public Entity entity;
        }

        struct QueueData
        {
            public int length;
            public int spawningSet;
        }

        QueueObjectiveView queueObjectiveView;

        public void OnLevelInitialized()
        {
            // In edit mode no queue state is built, but the animation config is still read.
            if (!levelEditor.inEditMode)
            {
                Reset();
                objective = round.objectiveProgress.Find(a => a.type == objectiveType);
                if (objective != null)
                {
                    config = (QueueObjectiveConfig) objective.config;
                    InitQueues();
                }
            }
            animationConfig = configuration.core.animations.queueObjective;
        }

        public void OnStartLevel()
        {
            if (objective != null)
            {
                GenerateQueue();
            }
        }

        /// <summary>
        /// In the editor the target is the number of queues; for example, lengths "3,2,3" give a
        /// target of 3.
        /// </summary>
        public bool OnLevelEditorUpdateAutoAmountObjective(Objective progressObjective)
        {
            if (progressObjective.type == objectiveType)
            {
                progressObjective.targetAmount = GetSplitLengths((QueueObjectiveConfig) progressObjective.config).Length;
                return true;
            }
            return false;
        }

        void Reset()
        {
            queues.Clear();
            currentQueueItems.Clear();
            lastHandledMatchid = -1;
            queueItemProgress = 0;
            config = null;
            objective = null;
        }

        /// <summary>
        /// Static, so the editor can call it with any objective's config and not only the running
        /// one.
        /// </summary>
        static string[] GetSplitLengths(QueueObjectiveConfig queueConfig)
        {
            Engine.LogAssert(!string.IsNullOrEmpty(queueConfig.lengths), "QueueObjective: Ensure lengths are set.");
            var queueLengths = queueConfig.lengths.Split(',');
            Engine.LogAssert(queueLengths.Length > 0, "QueueObjective: Ensure there's a at least one queue length specified.");
            return queueLengths;
        }

        void InitQueues()
        {
            var queueLengths = GetSplitLengths(config);

            Engine.LogAssert(!string.IsNullOrEmpty(config.spawningSets), "QueueObjective: Ensure spawning sets are set.");
            var spawningSets = config.spawningSets.Split(',');
            Engine.LogAssert(spawningSets.Length > 0, "QueueObjective: Ensure there's a at least one spawning set specified.");
            Engine.LogAssert(spawningSets.Length <= queueLengths.Length, "QueueObjective: Found more spawning sets than queue lengths specified, ensure it's equal or less.");

            queues.Clear();
            for (var i = 0; i < queueLengths.Length; i++)
            {
                // Queues beyond the last spawning set reuse that set: lengths "3,2,3" with sets
                // "0,1" map to sets 0, 1 and 1.
                var spawningSetIndex = i >= spawningSets.Length ? spawningSets.Length - 1 : i;
                int spawningSetNum;
                // TryParse leaves 0 on failure, so if logging returns, set 0 is used.
                if (!int.TryParse(spawningSets[spawningSetIndex], out spawningSetNum))
                {
                    Engine.LogException("QueueObjective: Invalid queue lengths specified. Valid example input: 3,2,3.");
                }
                // A set number past the level's spawning sets is logged and replaced with 0.
                if (!Engine.LogAssert(spawningSetNum < round.currentLevel.spawningSets.Count, "Specified spawning set in QueueObjective that's higher than amount of spawning sets in level (spawning set: " + spawningSetNum + ")."))
                {
                    spawningSetNum = 0;
                }
                
                int length;
                // Each length must parse as a positive integer.
                if (!int.TryParse(queueLengths[i], out length) || length <= 0)
                {
                    Engine.LogException("QueueObjective: Invalid length specified.");
                }

                queues.Add(new QueueData { length = length, spawningSet = spawningSetNum });
            }
        }

        /// <summary>
        /// Returns null when no queue is shown or every item of the current queue has been matched.
        /// </summary>
        public QueueItemData? GetNextItem()
        {
            if (currentQueueItems.Count > 0 && queueItemProgress < currentQueueItems.Count)
            {
                return currentQueueItems[queueItemProgress];
            }
            return null;
        }

        public void OnLevelEnded()
        {
            if (queueObjectiveView != null)
            {
                queueObjectiveView.ClearAll();
                Obj.Destroy(queueObjectiveView.gameObject);
            }
            Reset();
        }

        /// <summary>
        /// Only a hit that leaves a destructable entity at zero or fewer hitpoints counts, which is
        /// a hit that destroys it.
        /// </summary>
        public virtual void OnHit(Entity entity, HitContext context)
        {
            if (entity.hitpoints > 0 || !entity.destructable)
            {
                return;
            }

            if (context.match != null && context.match.id <= lastHandledMatchid)
            {
                return;
            }

            // Hits are ignored between a finished queue and the next GenerateQueue.
            if (currentQueueItems.Count <= 0 || queueItemProgress >= currentQueueItems.Count)
            {
                return;
            }

            var nextItem = currentQueueItems[queueItemProgress];

            // Only colour is compared; the item's type does not matter.
            if (entity.color != nextItem.entity.color)
            {
                return;
            }

            if (context.match != null)
            {
                lastHandledMatchid = context.match.id;
            }

            if (queueObjectiveView != null)
            {
                queueObjectiveView.CompleteItem(queueItemProgress, entity, flyUpView);
            }

            // After the last item, completion waits for the deliver and pre-complete animations.
            // Progress still moves past Count, so further hits are ignored until the next queue is
            // built.
            if (queueItemProgress >= currentQueueItems.Count - 1)
            {
                delayedActionSystem.After(animationConfig.deliverItemDuration + animationConfig.preCompleteDuration, CompleteCurrentQueue);
            }
            queueItemProgress++;

        }

        void CompleteCurrentQueue()
        {
            // The real count rises at once, while the visual count rises only after the collect
            // animation.
            objective.currentAmount++;
            if (queueObjectiveView != null)
            {
                queueObjectiveView.CompleteQueue(objective);
            }
            var delay = animationConfig.itemsToCollectableDuration + animationConfig.collectCollectableDuration + .1f;
            delayedActionSystem.After(delay, () =>
            {
                objective.currentAmountVisual++;
                // currentAmount indexes queues, so with 3 queues the third completion leaves it at
                // 3 and no new queue is built.
                if (objective.currentAmount < queues.Count)
                {
                    GenerateQueue();
                }
            });

        }

        /// <summary>
        /// Builds the queue at index currentAmount and restarts progress at its first item.
        /// </summary>
        void GenerateQueue()
        {
            currentQueueItems.Clear();
            queueItemProgress = 0;

            var queue = queues[objective.currentAmount];

            var spawningSet = round.currentLevel.spawningSets[queue.spawningSet];

            for (var i = 0; i < queue.length; i++)
            {
                var entry = SpawningSet.PickSpawningSetEntry(spawningSet.entries);

                currentQueueItems.Add(new QueueItemData() {entity = CreateEntity(entry.definition, entry.configuration)});
            }

            if (queueObjectiveView != null)
            {
                queueObjectiveView.SetQueue(currentQueueItems);
            }
        }

        public void OnAppendBoardPadding(RectOffset rectOffset)
        {
            if (objective != null)
            {
                // Adds space under the board only while a queue objective is active.
                rectOffset.bottom += animationConfig.boardBottomOffset;
            }
        }

        /// <summary>
        /// The view is created once and reused, but Init runs on every focus.
        /// </summary>
        public void OnFocusedCameraOnBoard()
        {
            if (!levelEditor.inEditMode && queueObjectiveViewAsset.asset != null && objective != null)
            {
                if (queueObjectiveView == null)
                {
                    queueObjectiveView = Obj.Create(queueObjectiveViewAsset.asset, boardView.gameObject);
                }
                queueObjectiveView.Init(animationConfig);
            }
        }

        /// <summary>
        /// Builds a display-only entity outside the pool at the origin. InitItem initialises it and
        /// it is given a view, so it carries a colour and visuals.
        /// </summary>
        Entity CreateEntity(string definition, string configuration)
        {
            var item = new Entity();
            item.definition = definition;
            item.configuration = configuration;
            item.position = new Vector2(0,0);

            events.InitItem(item);
            viewFactory.Create(item);
            return item;
        }

        /// <summary>
        /// The objective parameter hides the field of the same name. Reachable entities of the next
        /// colour are added before unreachable ones, and isOrdered marks that order. Each target is
        /// rechecked through IsFulfillingQueue.
        /// </summary>
        public bool OnFillTargetsForSpecialObjective(SwappableObjectiveRemover.Targets targets, Entity org, Objective objective)
        {

            var next = GetNextItem();

            if (objective.type == objectiveType && next != null)
            {
                targets.isOrdered = true;

                targets.AddRange(pool.entities.Random(e => e.color == next.Value.entity.color && hitEntity.CanHitReach(e), -1));
                targets.AddRange(pool.entities.Random(e => e.color == next.Value.entity.color && !hitEntity.CanHitReach(e), -1));

                if(targets.Count > 0) targets.validate = IsFulfillingQueue;

                return true;
            }
            return false;
        }

        public bool OnIsEntityFulfillingSelfManagedObjective(Entity entity)
        {
            return objective != null && IsFulfillingQueue(entity);
        }
        /// <summary>
        /// Any entity qualifies once the objective is done or no item is pending; otherwise only
        /// the next item's colour qualifies.
        /// </summary>
        bool IsFulfillingQueue(Entity entity)
        {
            var next = GetNextItem();
            return objective.IsCompleted || !next.HasValue || next.Value.entity.color == entity.color;
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() {type = objectiveType, config = new QueueObjectiveConfig(), autoAmount = true}
            );
        }
    }
}
