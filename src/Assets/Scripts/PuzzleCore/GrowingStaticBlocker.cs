/*
 * Makes static blockers spread across the board. After a player move that destroyed no blocker,
 * and once entities settle, one random interactable gem next to a blocker is removed and a new
 * blocker is created in its cell. The move, destroy and settle handlers share three fields:
 * madeMove, hitGrowingBlocker and the live blocker count. Each growth also raises the blocker
 * objective's target when that objective uses autoAmount. Editor hooks add a brush and the
 * objective type.
 */
using System.Collections.Generic;
using PuzzleCore;

#pragma warning disable 649

namespace PuzzleCore
{
    public class GrowingStaticBlocker : Feature
    {
        [Inject]
        Pool pool;
        [Inject]
        Grid grid;
        [Inject]
        Round round;
        [Inject]
        Events events;
        [Inject]
        ViewFactory viewFactory;

        /// <summary>
        /// Reused buffer that is refilled on every FindTarget call.
        /// </summary>
        readonly EntityList targets = new EntityList();

        /// <summary>
        /// Set by a move and cleared after a growth, so at most one gem is converted per move.
        /// </summary>
        bool madeMove;
        /// <summary>
        /// Set when a blocker is destroyed and cleared by the next move, so destroying a blocker
        /// stops growth for that move.
        /// </summary>
        bool hitGrowingBlocker;
        /// <summary>
        /// Number of blockers on the board; at zero there is nothing to grow from.
        /// </summary>
        int currentAmount;

        public void OnInitItem(Entity e)
        {
            if (e.definition == ">")
            {
                e.type = "GrowingStaticBlocker";
                e.layer = Layer.Item;
                e.blocking = true;
                e.hitBlocking = true;
                e.hittableByNeighbors = true;
                e.trickling = false;
                e.hitpoints = e.ParseConfiguration(1);
            }
        }
        
        public void OnLevelInitialized()
        {
            // Gives the starting count of blocker items, skipping empty cells.
            currentAmount = grid.items.Find(i => i != null && i.type == "GrowingStaticBlocker").Count;
        }

        public void OnEntityDestroyed(Entity e)
        {
            if (e.type == "GrowingStaticBlocker")
            {
                hitGrowingBlocker = true;
                currentAmount--;
            }
        }

        public void OnMoveMade()
        {
            madeMove = true;
            hitGrowingBlocker = false;
        }

        public void OnEntitiesSettled()
        {
            if (hitGrowingBlocker || !madeMove || !round.playing || currentAmount <= 0)
            {
                return;
            }

            var entity = FindTarget();
            if (entity == null)
            {
                return;
            }

            // The gem leaves the pool and loses its view before the blocker takes its place.
            pool.DestroyEntity(entity);
            if (entity.view != null)
            {
                Obj.Destroy(entity.view);
            }
            CreateNewGrowingBlocker(entity);
            UpdateObjective();

            hitGrowingBlocker = false;
            madeMove = false;
        }

        Entity FindTarget()
        {
            targets.Set(
                e => e.type == "Gem" &&
                     e.canInteract &&
                     HasGrowingBlockerNeighbour(e),
                -1, true);

            if (targets.Count == 0)
            {
                return null;
            }

            return targets.Random();
        }

        bool HasGrowingBlockerNeighbour(Entity entity)
        {
            for (var i = 0; i < grid.allDirections.Length; i++)
            {
                var item = grid.GetItemIfValid(entity.gridPosition + grid.allDirections[i]);
                if (item != null && item.type == "GrowingStaticBlocker")
                {
                    return true;
                }
            }
            return false;
        }

        void CreateNewGrowingBlocker(Entity replacedEntity)
        {
            // The new entity gets the ">" definition, so InitItem runs OnInitItem above and
            // applies every blocker flag. It starts at the gem's position with its move target on
            // the gem's cell, and the count rises to include it.
            var newGrowingEntity = pool.CreateEntity(true);
            newGrowingEntity.layer = Layer.Item;
            newGrowingEntity.definition = ">";
            newGrowingEntity.position = replacedEntity.position;
            newGrowingEntity.move.target = replacedEntity.gridPosition;
            events.InitItem(newGrowingEntity);
            viewFactory.Create(newGrowingEntity);
            currentAmount++;
        }
        
        void UpdateObjective()
        {
            // With an autoAmount objective, each grown blocker raises the target by one; otherwise
            // the target is left as it was set.
            var currentGrowingBlockerObjective = round.objectiveProgress.Find(o => o.type == "GrowingStaticBlocker");

            if (currentGrowingBlockerObjective != null && currentGrowingBlockerObjective.autoAmount)
            {
                currentGrowingBlockerObjective.targetAmount++;
            }

        }

        public void OnLevelEditorInitBrushes(List<BrushGroup> brushGroups)
        {
            // Blockers cannot be painted onto EmptyField cells.
            brushGroups.AddSimpleBrushGroup(Layer.Item, "GrowingStaticBlocker", ">",
                FilterRule.Create(Layer.Field, null, FilterRule.Type.NotAllowed, "EmptyField")
            );
        }

        public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
        {
            possibleObjectives.Add(
                new Objective() { type = "GrowingStaticBlocker", autoAmount = true }
            );
        }
    }
}
