/*
 * Applies the effects of a list of matches. A swap-triggered match fires its active entity's Swap
 * trigger once. Every other match goes through Events.ProcessMatch, hits each member entity and
 * its neighbours, resets the members' match state, plays a match sound and counts one cascade.
 * Round.cascade grows by one for each match of the second kind.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public class ProcessMatchesSystem : Controller
    {
        [Inject] private HitEntity hitEntity;
        [Inject] private Sounds sounds;
        [Inject] private Round round;
        [Inject] private Events events;

        public void ProcessMatches(List<Match> matches)
        {
            if (matches == null || matches.Count == 0)
            {
                return;
            }

            var length = matches.Count;
            for (int i = 0; i < length; i++)
            {
                var match = matches[i];
                if (match.type == Match.Type.TriggerBySwap)
                {
                    // The triggered flag keeps an entity from firing its Swap trigger twice when
                    // it is the active entity of several matches; matched is cleared either way.
                    if (!match.activeEntity.triggered)
                    {
                        match.activeEntity.triggered = true;
                        var hitContext = new HitContext {match = match};
                        events.Trigger(match.activeEntity, TriggerType.Swap, ref hitContext);
                    }
                    
                    match.activeEntity.matched = false;
                }
                else
                {
                    events.ProcessMatch(match);
                    foreach (var entity in match.entities)
                    {
                        // All members are hit only after ProcessMatch has run, and their matched
                        // and hitByMatch fields are reset only after every member has been hit.
                        hitEntity.HitPositionAndNeighbors(entity, 1, 0f,new HitContext { match = match});
                    }

                    var entities = match.entities;
                    var entityCount = entities.Count;
                    for (int j = 0; j < entityCount; j++)
                    {
                        var entity = entities[j];
                        entity.matched = false;
                        entity.hitByMatch = null;
                    }

                    // The post-increment passes the current cascade to the sound and then advances
                    // it: starting from 0, the first match plays with cascade 0 and the next with
                    // 1.
                    sounds.PlayMatchSound(round.cascade++);
                    round.tracking.cascades++;
                }
            }
        }
    }
}
