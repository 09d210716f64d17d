/*
 * Collects entities that have finished moving into arrivingEntities so that match detection can
 * run over them. AddIfApplicable and AddNonDestroyedMatchEntities feed the list, FindMatches hands
 * it to Events.ProcessArrivingEntities, and CleanupArrivingEntities resets each entity's swap data
 * and then empties the list. The constructor stores each new object in the static instance field,
 * so that field holds the most recently constructed one. When debugMoveMode is set, FindMatches
 * returns null instead of matching.
 */
using System;
using System.Collections.Generic;

namespace PuzzleCore
{
    public class ArrivingSystem : Controller
    {
        public static ArrivingSystem instance;

        [Inject]
        private Events events;

        /// <summary>
        /// Entities that are candidates for events that are executed after they have arrived at their target position
        /// ex. OnMove, OnMoveToRubbleTile
        /// </summary>
        public List<Entity> arrivingEntities = new List<Entity>();
        public bool debugMoveMode;

        public ArrivingSystem()
        {
            instance = this;
        }

        public bool HasArrivingEntities
        {
            get { return arrivingEntities.Count > 0; }
        }

        public List<Match> FindMatches()
        {
            return (!debugMoveMode) ? events.ProcessArrivingEntities(arrivingEntities) : null;
        }

        public void AddIfApplicable(Entity entity)
        {
            // Entities marked for destruction are skipped, as is one that is still moving without
            // approaching; a move that is inactive, or active and approaching, counts as arrived.
            if (entity.willBeDestroyed || (entity.move.active && !entity.move.approaching))
            {
                return;
            }

            arrivingEntities.Ensure(entity);
            // Both move flags are cleared, so the entity is no longer seen as moving, and a later
            // call for the same entity passes the check above again.
            entity.move.approaching = false;
            entity.move.active = false;
        }

        public void CleanupArrivingEntities()
        {
            foreach (var entity in arrivingEntities)
            {
                ClearSwap(entity);
            }

            arrivingEntities.Clear();
        }

        public void ClearSwap(Entity e)
        {
            e.swap.active = false;
            e.swap.@from = IntVector2.none;
            e.swap.partner = null;
        }

        public void AddNonDestroyedMatchEntities(List<Match> matches)
        {
            if (matches == null || matches.Count == 0)
            {
                return;
            }

            var length = matches.Count;
            for (int i = 0; i < length; i++)
            {
                // Matches of type TriggerBySwap are skipped, so their entities are not queued for
                // arrival checks.
                if (matches[i].type != Match.Type.TriggerBySwap)
                {
                    var entities = matches[i].entities;
                    int innerLength = entities.Count;
                    for (int j = 0; j < innerLength; j++)
                    {
                        AddIfApplicable(entities[j]);
                    }
                }
            }
        }
    }
}
