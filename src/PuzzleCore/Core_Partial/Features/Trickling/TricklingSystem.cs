/*
 * Moves items after board changes. Each OnTrickle works on items, which aliases grid.items until
 * the first change and then becomes a copy, so the grid's own array is never written here. Every
 * pass runs, per area, straight moves, diagonal moves into cells nothing reaches straight along,
 * and refills from spawners. The first pass animates real moves and pops spawner queues. If a
 * spawner ran out and had to create an entity, further passes only simulate, until nothing moves.
 * Smart assignment and view creation follow.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Alsanor.Coroutines;
using UnityEngine;

namespace PuzzleCore
{
    public class TricklingSystem : Feature
    {
        [Inject] private Grid grid;
        [Inject] private Events events;
        [Inject] private Pool pool;
        [Inject] private Round round;
        [Inject] private ViewFactory viewFactory;
        [Inject] private SmartAssignment smartAssignment;
        [Inject] private ArrivingSystem arrivingSystem;
        [Inject] private Configuration configuration;
        [Inject] private TricklingAreas tricklingAreas;

        /// <summary>
        /// Entities spawned in the real pass; AssignAndCreateEntities creates their views and
        /// clears the list.
        /// </summary>
        private List<Entity> entitiesThatNeedViews = new List<Entity>();
        private Entity[,] items;
        /// <summary>
        /// True only during the first pass of OnTrickle; later passes change items without
        /// animating or popping queues.
        /// </summary>
        protected bool actuallyMoveEntity;
        /// <summary>
        /// Set once a spawner had to create a new entity; it keeps OnTrickle looping and enables
        /// smart assignment.
        /// </summary>
        protected bool makePrediction;
        private bool colorAssignmentEnabled = true;
        /// <summary>
        /// Entities moved in the current pass; a diagonal move never takes one of them.
        /// </summary>
        private HashSet<Entity> movedEntities = new HashSet<Entity>();
        private TricklingArea currentArea;

        /// <summary>
        /// Per spawner id, how many queued entities the simulated passes have used so far in this
        /// OnTrickle. Later simulated spawns read further along the queue without popping it.
        /// </summary>
        private Dictionary<int, int> spawnerQueuePredictionIndexes = new Dictionary<int, int>();

        private readonly System.Func<int, int, Direction, bool> moveEntityFunc;
        private readonly System.Func<int, int, Direction, bool> spawnEntityFunc;
        private readonly System.Func<int, int, Direction, bool> moveDiagonalFunc;
        private readonly System.Func<int, int, Direction, OptionalResult<bool>> canSomethingTrickleDownFromAboveFunc;

        private List<Entity> allSpawners = new List<Entity>();
        /// <summary>
        /// Spawner count times the configured delay between spawners; used by CanSpawnerSpawn.
        /// </summary>
        private float spawnerMaxDelay = 0;


        /// <summary>
        /// Each method group is converted to a delegate once here; passing the method directly
        /// would create a new delegate object on every call.
        /// </summary>
        public TricklingSystem()
        {
            moveEntityFunc = MoveEntity;
            spawnEntityFunc = SpawnEntity;
            moveDiagonalFunc = MoveDiagonal;
            canSomethingTrickleDownFromAboveFunc = CanSomethingTrickleDownFromAbove;
        }

        private AnimationConfig AnimationConfig
        {
            get { return configuration.core.animations; }
        }

        public Entity[,] Items
        {
            get { return items; }
        }
        


        public virtual void OnLevelEnded()
        {
            items = null;
            tricklingAreas.areas = null;
            entitiesThatNeedViews.Clear();
            allSpawners.Clear();
        }

        public void OnEnableColorAssignment(bool enable)
        {
            colorAssignmentEnabled = enable;
        }


        public virtual void OnLevelInitialized()
        {
            items = null;
            entitiesThatNeedViews.Clear();
            allSpawners = pool.entities.FindAll(EntitySpawningExtensions.IsSpawning);
            spawnerMaxDelay = allSpawners.Count * AnimationConfig.spawner.delayBetweenSpawners;
        }

        /// <summary>
        /// Only areas that contain pos and list dir among their feeding directions switch to it,
        /// and their reverse direction is updated with it.
        /// </summary>
        public void OnConfirmDirection(IntVector2 pos, Direction dir)
        {
            foreach (var area in tricklingAreas.areas)
            {
                if (area.positions.Contains(pos) && area.directions.Contains(dir))
                {
                    area.direction = dir;
                    area.reverseDirection = DirectionalTrickling.Reverse(dir);
                }
            }
        }

        public void ResetAreas()
        {
            if (tricklingAreas.areas != null)
            {
                foreach (var tricklingArea in tricklingAreas.areas)
                {
                    tricklingArea.ResetArea();
                }
            }
        }

        /// <summary>
        /// Each pass clears movedEntities and ORs the results of the three steps. The loop stops
        /// once a pass changes nothing, or when no new entity was ever needed. Example: if every
        /// refill was served from existing queues, makePrediction stays false and there is exactly
        /// one real pass.
        /// </summary>
        public virtual void OnTrickle(bool preventMatches = false, bool forceAssignColors = false)
        {
            int nextIdBefore = Entity.NextId;
            int entitiesCountBefore = pool.entities.Count;
            PrepareEntities();

            foreach (var area in tricklingAreas.areas)
            {
                area.ResetDiagonalPredictions();
            }

            bool tricklingResult;
            do
            {
                movedEntities.Clear();
                tricklingResult = TrickleOrthogonally();
                tricklingResult |= TrickleDiagonally();
                tricklingResult |= Refill();
                actuallyMoveEntity = false;
            }
            while (tricklingResult && makePrediction);

            // Items that end up approaching on the final board and are not marked for destruction
            // get a bounce and are offered to the arriving system.
            for (int x = 0; x < grid.size.x; x++)
            {
                for (int y = 0; y < grid.size.y; y++)
                {
                    Entity item = items[x, y];
                    if (item != null && !item.willBeDestroyed && item.move.approaching)
                    {
                        item.PlayAnimationIfPossible("bounce");
                        arrivingSystem.AddIfApplicable(item);
                    }
                }
            }

            AssignAndCreateEntities(forceAssignColors, preventMatches);
            AddLog(nextIdBefore, entitiesCountBefore);
        }


        /// <summary>
        /// Calls are dropped from builds where UNITY_EDITOR is not defined. Builds a text of the
        /// ids of entities appended to the pool since the snapshot and the ids of queued entities
        /// at or above the old next id. Returns early when neither grew.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void AddLog(int nextIdBefore, int entitiesCountBefore)
        {
            Pool pool = Injector.Get<Pool>();
            if (Entity.NextId <= nextIdBefore && pool.entities.Count <= entitiesCountBefore)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();

            if (pool.entities.Count > entitiesCountBefore)
            {
                sb.Append("Spawned " + (pool.entities.Count - entitiesCountBefore) + "\n");
                // Treats entries from the old count onward as the spawned ones, which relies on
                // new entities being appended.
                for (int i = entitiesCountBefore; i < pool.entities.Count; i++)
                {
                    sb.Append(pool.entities[i].id);
                    if (i < pool.entities.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }
                sb.Append("\n");
            }

            if (Entity.NextId > nextIdBefore)
            {
                List<Entity> newQueue = new List<Entity>();
                for (int i = 0; i < pool.entities.Count; i++)
                {
                    Entity spawner = pool.entities[i];
                    if (spawner.IsSpawning())
                    {
                        for (int j = 0; j < spawner.spawning.queue.Count; j++)
                        {
                            if (spawner.spawning.queue[j].id >= nextIdBefore)
                            {
                                newQueue.Add(spawner.spawning.queue[j]);
                            }
                        }
                    }
                }

                if (newQueue.Count > 0)
                {
                    sb.Append("Queued " + newQueue.Count + "\n");
                    for (int i = 0; i < newQueue.Count - 1; i++)
                    {
                        sb.Append(newQueue[i].id);
                        sb.Append(", ");
                    }
                    sb.Append(newQueue.Last().id);
                }
            }
        }


        /// <summary>
        /// Makes the working board alias grid.items and clears every pooled entity's trickled flag.
        /// Starts a real, non-predicting pass with empty prediction indexes.
        /// </summary>
        protected void PrepareEntities()
        {
            items = grid.items;

            foreach (var item in pool)
            {
                item.trickled = false;
            }
            
            actuallyMoveEntity = true;
            makePrediction = false;

            spawnerQueuePredictionIndexes.Clear();
        }

        /// <summary>
        /// Smart assignment runs only when color assignment is enabled and either a prediction was
        /// needed or the caller forces it. Views for entities spawned in the real pass are created
        /// after it.
        /// </summary>
        protected void AssignAndCreateEntities(bool forceAssignColors, bool preventMatches)
        {
            if (colorAssignmentEnabled)
            {
                if (makePrediction || forceAssignColors)
                {
                    smartAssignment.Assign(items, preventMatches, false);
                }
            }

            for (int i = 0; i < entitiesThatNeedViews.Count; i++)
            {
                viewFactory.Create(entitiesThatNeedViews[i]);
            }
            entitiesThatNeedViews.Clear();
        }

        /// <summary>
        /// Sets currentArea before each area, because the diagonal helpers read it. Returns whether
        /// any area changed something, and false when no areas exist.
        /// </summary>
        private bool IterateAllAreas(System.Func<int, int, Direction, bool> func, bool useSecondaryDirection = false, bool reverse = false, bool skipFirstLine = false)
        {
            bool didDoSomething = false;

            if (tricklingAreas.areas != null)
            {
                foreach (var area in tricklingAreas.areas)
                {
                    currentArea = area;
                    didDoSomething |= items.Iterate(area, useSecondaryDirection, reverse, skipFirstLine, func);
                }
            }

            return didDoSomething;
        }

        private bool TrickleOrthogonally()
        {
            return IterateAllAreas(moveEntityFunc);
        }

        private bool MoveEntity(int x, int y, Direction dir)
        {
            int nextX = x + dir.DirToX();
            int nextY = y + dir.DirToY();

            return TrickleEntityFromTo(x, y, nextX, nextY);
        }

        /// <summary>
        /// Moves one item a step within items. The item must be trickling, not marked for
        /// destruction, frozen or swapping, and must be idle, approaching, or in a simulated pass.
        /// The target cell must be in bounds and empty. An event may redirect the destination; the
        /// field there must then not block and the cell must still be empty.
        /// </summary>
        protected bool TrickleEntityFromTo(int x, int y, int nextX, int nextY)
        {
            Entity item = items[x, y];
            bool trickled = false;
            if (item != null && item.trickling && !item.willBeDestroyed && !item.isFrozen &&
                (!item.move.active || item.move.approaching || !actuallyMoveEntity))
            {
                bool canTrickle = false;
                Vector2 oldPosition = item.position;
                Vector2 newPosition = oldPosition;
                IntVector2 destination = new IntVector2(nextX, nextY);
                IntVector2 delta = new IntVector2(nextX - x, nextY - y);

                if (items.InBounds(nextX, nextY) && items[nextX, nextY] == null && !item.swap.active)
                {
                    // A deviated move places the item one delta behind the new destination, so it
                    // still travels one step. Example: from (2,5) with delta (0,-1), redirected to
                    // (6,1), the new position is (6,2).
                    if (events.ComputeDeviatingTricklingDestination(ref destination, delta))
                    {
                        newPosition = (Vector2)(destination - delta);
                    }

                    Entity field = grid.GetField(destination);
                    if (!field.IsBlocking())
                    {
                        canTrickle = items[destination.x, destination.y] == null;
                    }
                }

                if (canTrickle)
                {
                    // Copy-on-write: the first change in a trickle copies grid.items, so later
                    // writes leave the grid untouched.
                    if (items == grid.items)
                    {
                        items = grid.items.Copy();
                    }
                    items[x, y] = null;
                    items[destination.x, destination.y] = item;
                    trickled = true;

                    movedEntities.Add(item);
                }

                // Only the real pass animates, and only for items not yet trickled in this call
                // that are idle or approaching; simulated moves change items alone.
                if (canTrickle && actuallyMoveEntity && !item.trickled && (!item.move.active || item.move.approaching))
                {
                    item.position = newPosition;
                    item.Trickle(destination, AnimationConfig.moveSystem.useAcceleration);
                    if (newPosition != oldPosition)
                    {
                        events.DeviatedTrickling(item, oldPosition);
                    }
                }
            }
            return trickled;
        }

        /// <summary>
        /// Areas re-evaluate their secondary direction before the diagonal pass, which iterates
        /// with the secondary direction, reversed, and skips the first line.
        /// </summary>
        private bool TrickleDiagonally()
        {
            EvaluateSecondaryDirection();
            return IterateAllAreas(moveDiagonalFunc, true, true, true);
        }

        /// <summary>
        /// An empty, non-blocking cell that nothing can reach straight along dir takes an eligible
        /// entity from one of its two diagonal cells, and that cell is cleared in items. The entity
        /// is animated only in the real pass.
        /// </summary>
        private bool MoveDiagonal(int x, int y, Direction dir)
        {
            bool didTrickle = false;
            
            IntVector2 pos = new IntVector2(x, y);

            Entity item = items[x, y];
            Entity field = grid.GetField(x, y);
            if (item == null && !field.IsBlocking() && !CanTrickleFromDirection(pos, dir))
            {
                EntityAndPosition possible = GetDiagonalAboveEntity(pos, dir);
                if (possible.entity != null)
                {

                    if (items == grid.items)
                    {
                        items = grid.items.Copy();
                    }

                    items[x, y] = possible.entity;
                    items[possible.position.x, possible.position.y] = null;

                    movedEntities.Add(possible.entity);

                    didTrickle = true;

                    // Tells the area a diagonal move happened, passing whether this pass is real.
                    currentArea.SetDiagonalDirection(actuallyMoveEntity);

                    if (actuallyMoveEntity && !possible.entity.trickled && 
                        (!possible.entity.move.active || possible.entity.move.approaching))
                    {
                        possible.entity.Trickle(new IntVector2(x, y), AnimationConfig.moveSystem.useAcceleration);
                    }
                }
            }

            return didTrickle;
        }

        private void EvaluateSecondaryDirection()
        {
            foreach (var area in tricklingAreas.areas)
            {
                area.EvaluateSecondaryDirection(actuallyMoveEntity);
            }
        }

        /// <summary>
        /// Callback for CanTrickleFromDirection. An item answers with its trickling flag. A field
        /// redirected by an event continues one step along dir from the returned field. A spawning
        /// field answers true and a blocking field false; anything else gives None.
        /// </summary>
        private OptionalResult<bool> CanSomethingTrickleDownFromAbove(int x, int y, Direction dir)
        {
            Entity item = items[x, y];
            if (item != null)
            {
                return item.trickling;
            }

            Entity field = grid.GetField(x, y);
            if (events.ComputeDeviatingTricklingOrigin(ref field))
            {
                IntVector2 pos = field.gridPosition + dir.DirToVector2();
                return CanSomethingTrickleDownFromAbove(pos.x, pos.y, dir);
            }

            if (field.IsSpawning())
            {
                return true;
            }
            if (field.IsBlocking())
            {
                return false;
            }
            return OptionalResult.None;
        }


        private bool CanTrickleFromDirection(IntVector2 pos, Direction dir)
        {
            return grid.fields.SearchTowards(pos.x, pos.y, dir, canSomethingTrickleDownFromAboveFunc, true);
        }

        /// <summary>
        /// Tries both diagonal cells, starting at the index given by the area's diagonal direction;
        /// with 1, index 1 is tried before index 0. Returns the first eligible non-sticky entity at
        /// once, otherwise the first eligible sticky one, otherwise a result whose entity is null.
        /// Eligibility excludes entities moved this pass and matches the straight-move conditions.
        /// </summary>
        private EntityAndPosition GetDiagonalAboveEntity(IntVector2 pos, Direction dir)
        {
            IntVector2[] diagonalPos = currentArea.GetDiagonalPositions(pos, dir);

            EntityAndPosition stickyEntityAndPos = new EntityAndPosition();
            for (int i = 0; i < 2; i++)
            {
                IntVector2 diagPos =
                    diagonalPos[(i + currentArea.GetDiagonalDirection(actuallyMoveEntity))%2];
                if (items.InBounds(diagPos))
                {
                    Entity possible = items[diagPos.x, diagPos.y];
                    if (possible != null && possible.trickling && !possible.willBeDestroyed && !possible.isFrozen &&
                        !possible.swap.active && !movedEntities.Contains(possible) &&
                        (!possible.move.active || possible.move.approaching || !actuallyMoveEntity))
                    {
                        if (!possible.sticky)
                        {
                            return new EntityAndPosition() { entity = possible, position = diagPos };
                        }
                        else
                        {
                            if (stickyEntityAndPos.entity == null)
                            {
                                stickyEntityAndPos.entity = possible;
                                stickyEntityAndPos.position = diagPos;
                            }
                        }
                    }
                }
            }

            return stickyEntityAndPos;
        }

        struct EntityAndPosition
        {
            public Entity entity;
            public IntVector2 position;
        }

        private bool Refill()
        {
            return IterateAllAreas(spawnEntityFunc);
        }

        private bool SpawnEntity(int x, int y, Direction dir)
        {
            int nextX = x + dir.DirToX();
            int nextY = y + dir.DirToY();

            return SpawnEntity(x, y, nextX, nextY);
        }

        /// <summary>
        /// Fills the cell one step ahead of a spawning field when that cell is in bounds, empty in
        /// items, not blocking, and the spawner may spawn. The entity comes from the spawner's
        /// queue: popped in the real pass, read at the prediction index in simulated passes. Once
        /// the queue is used up, a new entity is created at the spawner cell and makePrediction is
        /// set.
        /// </summary>
        protected bool SpawnEntity(int x, int y, int nextX, int nextY)
        {
            bool didRefill = false;

            Entity spawner = grid.GetField(x, y);
            if (spawner.IsSpawning())
            {
                bool canProduce = false;
                if (items.InBounds(nextX, nextY) && items[nextX, nextY] == null)
                {
                    Entity next = grid.GetField(nextX, nextY);
                    if (!next.IsBlocking())
                    {
                        canProduce = CanSpawnerSpawn(spawner);
                    }
                }

                if (canProduce)
                {
                    Entity newEntity;

                    int newEntityPredictionIndex;
                    bool createdNewEntity = false;

                    if (!spawnerQueuePredictionIndexes.TryGetValue(spawner.id, out newEntityPredictionIndex))
                    {
                        spawnerQueuePredictionIndexes[spawner.id] = 0;
                    }

                    if (newEntityPredictionIndex < spawner.spawning.queue.Count)
                    {
                        if (actuallyMoveEntity)
                        {
                            newEntity = spawner.spawning.queue.PopFirst();
                        }
                        else
                        {
                            newEntity = spawner.spawning.queue[newEntityPredictionIndex];
                            if (makePrediction)
                            {
                                ResetEntityForReassignment(newEntity);
                            }
                            spawnerQueuePredictionIndexes[spawner.id] = newEntityPredictionIndex + 1;
                        }
                    }
                    else
                    {
                        newEntity = pool.CreateEntity(false);
                        PrepareItem(newEntity, new IntVector2(x, y), spawner.spawning.id);
                        makePrediction = true;
                        createdNewEntity = true;
                    }

                    // Real pass: the entity joins the pool, starts moving into the cell, and is
                    // listed for a view.
                    if (actuallyMoveEntity)
                    {
                        pool.Add(newEntity);
                        newEntity.Trickle(new IntVector2(nextX, nextY), AnimationConfig.moveSystem.useAcceleration);
                        entitiesThatNeedViews.Add(newEntity);
                        events.StartSpawning(spawner);
                    }
                    else if(createdNewEntity)
                    {
                        // Example: with two queued entities, a third simulated spawn creates one
                        // that becomes queue[2], leaving the index at 3.
                        spawner.spawning.queue.Add(newEntity);
                        spawnerQueuePredictionIndexes[spawner.id]++;
                    }

                    if (items == grid.items)
                    {
                        items = grid.items.Copy();
                    }

                    items[nextX, nextY] = newEntity;

                    didRefill = true;
                }
            }
            return didRefill;
        }

        /// <summary>
        /// For a queued entity read again in a simulated pass, gives back one unit to its global
        /// spawning constraint when that constraint tracks a total left. It then prepares the
        /// entity for smart assignment at its move target.
        /// </summary>
        private void ResetEntityForReassignment(Entity e)
        {
            int spawningConstraintsIndex = round.currentLevel.GetGlobalSpawningContraintsIndex(e.definition, e.configuration);
            if (spawningConstraintsIndex > -1)
            {
                SpawningConstraint c = round.currentLevel.globalSpawningConstraints[spawningConstraintsIndex];
                if(c.useTotalLeftToSpawn)
                {
                    c.totalLeftToSpawn++;
                    round.currentLevel.globalSpawningConstraints[spawningConstraintsIndex] = c;
                }
            }
            SmartAssignment.PrepareForSmartAssignment(e, e.move.target);
        }

        /// <summary>
        /// Puts the new entity at the spawner cell as both position and move target, and marks it
        /// as a trickling item that needs smart assignment.
        /// </summary>
        public static void PrepareItem(Entity e, IntVector2 pos, int spawnedBy)
        {
            e.position = e.move.target = pos;
            e.layer = Layer.Item;
            e.trickling = true;
            e.spawnedBy = spawnedBy; 
            e.needsSmartAssignment = true;
        }

        /// <summary>
        /// A spawner may spawn when its flag allows it and, outside prediction, its spawn time has
        /// come. With a configured delay, if this spawner's time lies more than spawnerMaxDelay in
        /// the past, its time resets to now and the other spawners are pushed back by growing
        /// multiples of the delay. Example: three spawners with a 0.1 s delay give a max delay of
        /// 0.3 s, and the others get now+0.1 and now+0.2.
        /// </summary>
        private bool CanSpawnerSpawn(Entity spawner)
        {
            bool canSpawn = spawner.spawning.canSpawn && (makePrediction || Engine.time >= spawner.spawning.spawnTime);
            if (AnimationConfig.spawner.delayBetweenSpawners > 0 && canSpawn && !makePrediction &&
                Engine.time > spawner.spawning.spawnTime + spawnerMaxDelay)
            {
                spawner.spawning.spawnTime = Engine.time;

                float timeOffset = 0;
                foreach (var s in allSpawners)
                {
                    if (s != spawner)
                    {
                        timeOffset += AnimationConfig.spawner.delayBetweenSpawners;
                        s.spawning.spawnTime = Engine.time + timeOffset;
                    }
                }
            }

            return canSpawn;
        }
    }
}
