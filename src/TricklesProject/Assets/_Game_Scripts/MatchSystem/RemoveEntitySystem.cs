/*
 * Removes the entities flagged shouldRemoveThisFrame from the pool and grid, fires their destroy
 * triggers and events, and puts in any replacement entity. didOrWillRemoveEntities is recomputed
 * from scratch on each call. It ends up true if any entity in the pool is marked willBeDestroyed.
 */
namespace PuzzleCore
{
    public class RemoveEntitySystem : Controller
    {
        [Inject] private Pool pool;
        [Inject] private Events events;
        [Inject] private Grid grid;
        [Inject] private ViewFactory viewFactory;
        [Inject] private ArrivingSystem arrivingSystem;

        public bool didOrWillRemoveEntities;

        public void RemoveDestroyedEntities()
        {
            didOrWillRemoveEntities = false;

            foreach (var entity in pool)
            {
                didOrWillRemoveEntities |= entity.willBeDestroyed;
                if (entity.shouldRemoveThisFrame)
                {
                    // The triggered flag keeps the destroyed trigger from firing more than once
                    // for an entity.
                    if (entity.triggerByDestroying && !entity.triggered)
                    {
                        entity.triggered = true;
                        var ctx = new HitContext();
                        events.Trigger(entity, TriggerType.Destroyed, ref ctx);
                    }

                    pool.DestroyEntity(entity);

                    // The cell is cleared only while it still holds this entity, so another entity
                    // that has already moved into the target cell is kept.
                    if (grid.GetEntity(entity.layer, entity.move.target) == entity)
                    {
                        grid.SetEntity(entity.layer, entity.move.target, null);
                    }

                    DestroyViewIfNecessary(entity);
                    events.EntityDestroyed(entity);

                    if (entity.replaceBy != null)
                    {
                        pool.Add(entity.replaceBy);

                        // A replacement that already has a view keeps it; otherwise the factory
                        // creates one.
                        if (entity.replaceBy.view == null)
                        {
                            viewFactory.Create(entity.replaceBy);
                        }

                        arrivingSystem.AddIfApplicable(entity.replaceBy);
                    }
                }
            }

            // The grid is updated once, after all removals and replacements.
            grid.Update();
        }

        private void DestroyViewIfNecessary(Entity e)
        {
            if (e.view == null)
            {
                return;
            }

            var hitpointsView = e.view.GetComponent<IHitpointsView>();

            // A hitpoints view that is already playing its destroying animation is left alone
            // rather than destroyed here.
            if (hitpointsView == null || !hitpointsView.isDestroying)
            {
                e.DestroyViewIfExisting();
            }
        }
    }
}
