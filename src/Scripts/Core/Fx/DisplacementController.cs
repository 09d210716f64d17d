/*
 * Pushes the views of board entities away from an origin and lets them swing back over a set time,
 * or pulls them toward it when inverted. Three entry points pick the entities and the direction: a
 * given set pushed away from a grid cell, all items with views in the square of cells around an
 * origin pushed away from it, or that same square pushed in one shared direction. Each view then
 * runs its own coroutine, which puts it back on its entity every frame and adds an offset that
 * rises and falls along a half sine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>Pushes entity views away from an explosion and lets them spring back (or pulls them in, inverted).</summary>
    public class DisplacementController : Controller
    {
        [Inject] private Grid grid;

        public void AddEffect(IEnumerable<Entity> entities, IntVector2 origin, FxDisplacementData data, bool inverted)
        {
            if (data == null)
            {
                return;
            }
            foreach (var e in entities)
            {
                if (e != null && e.HasView())
                {
                    // The direction runs from the origin cell to the entity's cell; an entity on
                    // the origin cell gives zero and is skipped in Displace.
                    Displace(e, (Vector2)e.gridPosition - (Vector2)origin, data, inverted);
                }
            }
        }

        public void AddEffectWithRadius(Vector2 origin, int radius, FxDisplacementData data)
        {
            if (data == null)
            {
                return;
            }
            foreach (var e in EntitiesAround((IntVector2)origin, radius))
            {
                // Uses the entity's current position, not its grid cell, so an item in motion is
                // pushed from where it is.
                Displace(e, e.position - origin, data, false);
            }
        }

        public void AddEffectWithRadius(IntVector2 origin, int radius, IntVector2 direction, FxDisplacementData data)
        {
            if (data == null)
            {
                return;
            }
            foreach (var e in EntitiesAround(origin, radius))
            {
                Displace(e, direction, data, false);
            }
        }

        IEnumerable<Entity> EntitiesAround(IntVector2 origin, int radius)
        {
            // Covers a square of side 2·radius+1: radius 1 gives the 3×3 cells around the origin.
            for (var x = origin.x - radius; x <= origin.x + radius; x++)
                for (var y = origin.y - radius; y <= origin.y + radius; y++)
                {
                    var e = grid.GetItemIfValid(new IntVector2(x, y));
                    if (e != null && e.HasView()) yield return e;
                }
        }

        void Displace(Entity e, Vector2 direction, FxDisplacementData data, bool inverted)
        {
            if (direction == Vector2.zero)
            {
                return;
            }
            // Normalizing makes strength alone set the peak distance: direction (3,4) with
            // strength 0.15 gives the offset (0.09, 0.12).
            var offset = direction.normalized * data.strength * (inverted ? -1f : 1f);
            e.view.StartEngineCoroutine(Spring(e.view, offset, data.duration));
        }

        static IEnumerator Spring(EntityView view, Vector2 offset, float duration)
        {
            var start = Engine.time;
            // The spring ends early once the view no longer has an entity; a zero duration skips
            // the loop, so there is no division by zero.
            while (Engine.time < start + duration && view.entity != null)
            {
                var t = (Engine.time - start) / duration;
                // Resetting to the entity's position before adding the offset keeps offsets from
                // piling up frame after frame and lets the view follow a moving entity.
                view.UpdateView();
                // t runs from 0 to 1, so sin(t·π) goes 0, 1, 0: the push peaks at half the
                // duration and ends where it started.
                view.transform.localPosition += (Vector3)(offset * Mathf.Sin(t * Mathf.PI));
                yield return null;
            }
            // Places the view exactly on its entity when the spring ends.
            view.UpdateView();
        }
    }
}
