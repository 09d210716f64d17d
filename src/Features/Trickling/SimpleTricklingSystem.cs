/*
 * Settles the board: entities fall straight down, slide diagonally into cells nothing can reach
 * from above, and spawners fill the cells below them, all on a copy of the grid's item array.
 * OnTrickle runs one real pass that moves entities and pops spawner queues. If a spawner had to
 * create a new entity, it repeats the three steps as prediction passes that move nothing but
 * append preview entities to spawner queues, until a pass changes nothing. Smart colour assignment
 * then runs on the predicted board, and views are built for entities the real pass added to the
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace PuzzleCore {
    public class SimpleTricklingSystem : Feature {
        [Inject] Grid grid;
        [Inject] Events events;
        [Inject] Pool pool;
        [Inject] ViewFactory viewFactory;
        [Inject] SmartAssignment smartAssignment;
        [Inject] ArrivingSystem arrivingSystem;
        [Inject] Round round;
        List<Entity> entitiesThatNeedViews = new List<Entity>();
        /// <summary>
        /// Working board for the current OnTrickle call: it starts as grid.items and is copied
        /// before the first change, so assignments here never land in grid.items itself.
        /// </summary>
        public Entity[,] items;
        IntVector2[] possiblePosition = new IntVector2[2];
        bool colorAssignmentEnabled = true;
        bool actuallyMoveEntity;
        bool makePrediction;
        /// <summary>
        /// Persists across calls and is raised on each real diagonal slide. Its parity picks the
        /// column order and which diagonal neighbour is tried first.
        /// </summary>
        public int diagonalDirection;
        /// <summary>
        /// Starts equal to diagonalDirection and is raised on every slide, so prediction passes
        /// continue the same alternation without touching the real counter.
        /// </summary>
        private int predictionDiagonalDirection;
        private HashSet<Entity> movedEntities = new HashSet<Entity>();
        /// <summary>
        /// Per spawner id, how many queued entities the prediction passes have already consumed.
        /// </summary>
        private Dictionary<int, int> spawnerQueuePredictionIndexes = new Dictionary<int, int>();

        public Entity[,] Items {
            get { return items; }
        }

        public void OnEnableColorAssignment(bool enable) {
            colorAssignmentEnabled = enable;
        }
        public void OnTrickle(bool preventMatches = false, bool forceAssignColors = false) {
			int idBeforeTrickling = Entity.NextId;
            var entityCountBeforeTrickling = pool.entities.Count;
            items = grid.items;
            // The real moves below skip entities whose trickled flag is set, so every flag is
            // cleared first.
            foreach (var entity in pool) {
                entity.trickled = false;
            }
            predictionDiagonalDirection = diagonalDirection;
            actuallyMoveEntity = true;
            makePrediction = false;
            spawnerQueuePredictionIndexes.Clear();

            bool dirty;
            int iteration = 0;
            // Only the first pass moves entities. Later passes run only while the previous one
            // changed something and a spawner created a new entity. Clearing movedEntities each
            // pass means an entity that moved in a pass cannot also slide diagonally in it.
            do {
                movedEntities.Clear();
                dirty = TrickleVertically();
                dirty |= TrickleDiagonally();
                dirty |= Refill();
                actuallyMoveEntity = false;
                iteration++;
            } while(dirty && makePrediction);
            for (var c = 0;c < grid.size.x;c++) {
                for (var r = 0;r < grid.size.y;r++) {
                    var entity = items[c, r];
                    // The scan covers the predicted board; entities still approaching their target
                    // bounce and are handed to the arriving system.
                    if (entity != null && !entity.willBeDestroyed && entity.move.approaching) {
                        entity.PlayAnimationIfPossible("bounce");
                        arrivingSystem.AddIfApplicable(entity);
                    }
                }
            }
            if (colorAssignmentEnabled) {
                // Colours are assigned on the predicted board, including preview entities placed
                // there, only when this call created a new entity or the caller forces it.
                if (makePrediction || forceAssignColors) {
                    smartAssignment.Assign(items, preventMatches);
                }
            }
            // Only entities the real pass added to the pool get views; preview entities created by
            // prediction stay in spawner queues without one.
            for (var i = 0;i < entitiesThatNeedViews.Count;i++) {
                viewFactory.Create(entitiesThatNeedViews[i]);
            }
            entitiesThatNeedViews.Clear();
        }

        void SerializeEntityIds(string step, int iteration) {
            var size = new IntVector2(items.GetLength(0), items.GetLength(1));
            string entitiesAsString = string.Empty;

            for (int i = size.y - 1; i >= 0; i--) {
                var row = string.Empty;
                for (int j = 0; j < size.x; j++) {
                    if (j > 0) {
                        row += "|";
                    }
                    var item = items[j, i];
                    var itemString = item != null ? item.id.ToString(): " ";
                    row += " " + itemString + " ";
                }
                entitiesAsString += row + "\n";
            }
		}

        /// <summary>
        /// Scans each column from row 1 upward and moves an entity one cell down when the target is
        /// empty and not blocking. Because rows rise, a stack above a gap all steps down in one
        /// pass: entities at rows 2 and 3 above an empty row 1 end at rows 1 and 2.
        /// </summary>
        bool TrickleVertically() {
            var dirty = false;
            for (var column = 0; column < grid.size.x; column++) {
                for (var row = 1; row < grid.size.y; row++) {
                    var entity = items[column, row];
                    if (entity != null && entity.trickling && !entity.willBeDestroyed && !entity.isFrozen) {
                        // Entities already moving are eligible only while approaching, except in
                        // prediction passes, where nothing actually moves.
                        if (!entity.move.active || entity.move.approaching || !actuallyMoveEntity) {
                            bool didMove = false;
                            var targetPosition = new IntVector2(column, row-1);
                            var startingPosition = entity.position;
                            var snappingPosition = startingPosition;
                            if (!entity.swap.active) {
                                // A deviating destination may replace the target; the entity is
                                // then placed on the cell just above the new target so it falls
                                // one cell into it.
                                if (events.ComputeDeviatingTricklingDestination(ref targetPosition, IntVector2.down)) {
                                    snappingPosition = targetPosition + IntVector2.up;
								}
                                var field = grid.GetField(targetPosition);
                                if (!field.IsBlocking()) {
                                    didMove = items[targetPosition.x, targetPosition.y] == null;
                                }
                            }
                            if (didMove) {
                                // Copy before the first write so grid.items stays untouched; later
                                // writes in this call reuse the copy.
                                if (items == grid.items) {
                                    items = grid.items.Copy();
                                }
                                items[column, row] = null;
                                items[targetPosition.x, targetPosition.y] = entity;
                                dirty = true;
                                movedEntities.Add(entity);
                            }
                            // Entities are actually moved only in the first pass; prediction
                            // passes change items alone.
                            if (didMove && actuallyMoveEntity && !entity.trickled) {
                                if (!entity.move.active || entity.move.approaching) {
                                    entity.position = snappingPosition;
                                    entity.Move(targetPosition);
                                    // The position was set directly to the snap cell, so the
                                    // deviation event is raised with the cell the entity came
                                    // from.
                                    if (snappingPosition != startingPosition) {
                                        events.DeviatedTrickling(entity, startingPosition);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dirty;
        }


        /// <summary>
        /// A default value, with a null entity, means no diagonal candidate was found.
        /// </summary>
        struct EntityAndPosition {
            public Entity entity;
            public IntVector2 position;// position of the entity
        }

        /// <summary>
        /// Rows run from the second-highest down to 0, because the top row has nothing diagonally
        /// above it. A cell is filled diagonally only if it is empty, not blocking, and nothing can
        /// fall into it from straight above.
        /// </summary>
        bool TrickleDiagonally() {
            var dirty = false;
            IntVector2 size = this.grid.size;
            foreach(int column in EnumerateColumnsInAlternatingOrder()) {
                for (int row = size.y - 2; row >= 0; row--) {

                    IntVector2 pos = new IntVector2(column, row);
                    Entity entity = items[column, row];
                    Entity field = this.grid.GetField(column, row);
                    var fieldIsNotBlocked = !field.IsBlocking();

                    if(entity == null && fieldIsNotBlocked && !CanSomethingTrickleDownFromAbove(pos)) {
                        EntityAndPosition entityAndPosition = GetDiagonalAboveEntity(pos);
                        if(entityAndPosition.entity != null) {
                            if (items == grid.items) {
                                items = grid.items.Copy();
                            }
                            items[column, row] = entityAndPosition.entity;
                            items[entityAndPosition.position.x, entityAndPosition.position.y] = null;
                            movedEntities.Add(entityAndPosition.entity);
                            dirty = true;
                            // Each slide flips the parity, so the next search tries the other
                            // diagonal first; the real counter only changes in the real pass.
                            if (actuallyMoveEntity) {
                                diagonalDirection++;
                            }
                            predictionDiagonalDirection++;
                            if (actuallyMoveEntity && !entityAndPosition.entity.trickled) {
                                if (!entityAndPosition.entity.move.active || entityAndPosition.entity.move.approaching) {
                                    entityAndPosition.entity.Move(new IntVector2(column, row));
                                }
                            }
                        }
                    }
                }
            }
            return dirty;
        }

        /// <summary>
        /// As an iterator, this reads the counter once when enumeration starts, so the column order
        /// stays fixed for a whole pass even as slides change the counter. An even counter runs
        /// left to right, an odd one right to left.
        /// </summary>
        IEnumerable<int> EnumerateColumnsInAlternatingOrder() {
            int direction = actuallyMoveEntity ? diagonalDirection : predictionDiagonalDirection;
            if(direction % 2 == 0) {
                for(int x = 0; x < grid.size.x; x++) {
                    yield return x;
                }
            }
            else {
                for(int x = grid.size.x - 1; x >= 0; x--) {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// Walks up the column. The first entity found decides by its trickling flag. A deviating
        /// origin continues the scan above the field it points to. A spawner gives true and a
        /// blocker gives false. Reaching the top through empty fields gives true. So an empty cell
        /// under a blocker returns false and may be filled diagonally.
        /// </summary>
        bool CanSomethingTrickleDownFromAbove(IntVector2 pos) {
            for (int y = pos.y + 1; y < grid.size.y; y++) {
                var entity = items[pos.x, y];
                if (entity != null) {
                    return entity.trickling;
                }
                var field = grid.GetField(pos.x, y);
                if (events.ComputeDeviatingTricklingOrigin(ref field)) {
					return CanSomethingTrickleDownFromAbove(field.gridPosition);
                }
                if (field.IsSpawning()) {
                    return true;
                }
                if (field.IsBlocking()) {
                    return false;
				}
			}
			return true;
        }

        EntityAndPosition GetDiagonalAboveEntity(IntVector2 pos) {
            possiblePosition[0] = new IntVector2(pos.x - 1, pos.y + 1);
            possiblePosition[1] = new IntVector2(pos.x + 1, pos.y + 1);

            // save up-sticky entity if none could be found
            EntityAndPosition fallback = new EntityAndPosition();

            for (int i = 0; i < 2; i++) {
                int useDir = actuallyMoveEntity ? diagonalDirection : predictionDiagonalDirection;
                // With an even counter the up-left cell is tried first; with an odd one, the
                // up-right cell.
                var checkAtPos = possiblePosition[(i + useDir) % 2];

                // out of bounds
                if(checkAtPos.x < 0 || checkAtPos.x >= grid.size.x)
                    continue;

                var aboveEntity = items[checkAtPos.x, checkAtPos.y];

                // Entities already moved in this pass are excluded, so none moves twice in one
                // pass.
                if (aboveEntity != null &&
                    aboveEntity.trickling &&
                    !aboveEntity.willBeDestroyed &&
                    !aboveEntity.isFrozen &&
                    !aboveEntity.swap.active &&
                    !movedEntities.Contains(aboveEntity)) {
                    if (!aboveEntity.move.active || aboveEntity.move.approaching || !actuallyMoveEntity) {
                        // A non-sticky candidate wins at once. A sticky one is kept and returned
                        // only if neither neighbour offers a non-sticky candidate.
                        if(!aboveEntity.sticky) {
                            return new EntityAndPosition { entity = aboveEntity, position = checkAtPos };
                        }
                        else if(fallback.entity == null) {
                            fallback.entity = aboveEntity;
                            fallback.position = checkAtPos;
                        }
                    }
                }
            }

            return fallback;
        }

        /// <summary>
        /// A spawning field fills the cell below it when that cell is empty, not blocking, and the
        /// spawner allows spawning. Each spawner fills at most one cell per pass.
        /// </summary>
        bool Refill() {
            var dirty = false;
            for (var column = 0; column < grid.size.x; column++) {
                for (var row = 0; row < grid.size.y; row++) {
                    var spawner = grid.GetField(column, row);
                    if (spawner.IsSpawning()) {
                        bool isEmptyForCreation = false;
                        if (row > 0 && items[column, row - 1] == null) {
                            var field = grid.GetField(column, row - 1);
                            if (!field.IsBlocking()) {
								isEmptyForCreation = spawner.spawning.canSpawn;
                            }
                        }

                        if (isEmptyForCreation) {
                            Entity newEntity;
                            int previewIndex;
                            bool mustAddPreviewEntity = false;
                            // An id not yet seen yields index 0, which is also recorded.
                            if (!spawnerQueuePredictionIndexes.TryGetValue(spawner.id, out previewIndex)) {
                                spawnerQueuePredictionIndexes[spawner.id] = 0;
                            }
                            if (previewIndex < spawner.spawning.queue.Count) {
                                // The real pass takes from the front of the queue, so index 0
                                // still points at the next unspawned entry. Prediction passes only
                                // peek and advance the index.
                                if (actuallyMoveEntity) {
                                    newEntity = spawner.spawning.queue.PopFirst();
                                } else {
                                    newEntity = spawner.spawning.queue[previewIndex];
                                    if (makePrediction) {
                                        // A queued entity reused by a prediction pass has its
                                        // spawn budget returned and is prepared for colouring
                                        // again.
                                        ResetEntityForReassignment(newEntity);
                                    }
                                    spawnerQueuePredictionIndexes[spawner.id] = previewIndex + 1;
                                }
                            } else {
                                // The queue is used up, so a new entity is created and prediction
                                // is switched on, which keeps the outer loop running.
                                newEntity = pool.CreateEntity();
                                TricklingSystem.PrepareItem(newEntity, new IntVector2(column, row), spawner.spawning.id);
                                makePrediction = true;
                                mustAddPreviewEntity = true;
                            }
                            if (actuallyMoveEntity) {
                                pool.Add(newEntity);
                                entitiesThatNeedViews.Add(newEntity);
                                newEntity.Move(new IntVector2(column, row - 1), -1);
                            } else if (mustAddPreviewEntity) {
                                spawner.spawning.queue.Add(newEntity);
                                spawnerQueuePredictionIndexes[spawner.id]++;
                            }
                            if (items == grid.items) {
                                items = grid.items.Copy();
                            }
                            items[column, row - 1] = newEntity;
                            dirty = true;
                        }
                    }
                }
            }
            return dirty;
        }

        void ResetEntityForReassignment(Entity e) {
            // If the entity matches a global spawning constraint that counts down, one spawn is
            // given back and the changed constraint is stored back at its index. The entity is
            // then prepared for smart assignment at its move target.
            var globalContraintIndex = round.currentLevel.GetGlobalSpawningContraintsIndex(e.definition, e.configuration);
            if (globalContraintIndex > -1) {
                var spawningConstraint = round.currentLevel.globalSpawningConstraints[globalContraintIndex];
                if (spawningConstraint.useTotalLeftToSpawn) {
                    spawningConstraint.totalLeftToSpawn++;
                    round.currentLevel.globalSpawningConstraints[globalContraintIndex] = spawningConstraint;
                }
            }
            SmartAssignment.PrepareForSmartAssignment(e, e.move.target);
        }
    }
}
