/*
 * Handles a match by showing an effect at the replaced entity's cell and flying it along a Bezier
 * curve to a chosen entity, which explodes when reached. Curve shape and timing come from
 * InstantBlockerRemoverAnimationConfig, read through configuration on each use. FindTarget serves
 * as the flight's target callback: with no target yet it takes a random candidate, otherwise the
 * candidate nearest the current target.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;

namespace PuzzleCore {
    /// <summary>
    /// degrees, tangentLengthFactor and timePerUnit are passed straight to FlyToBezier.
    /// destroyViewDelay is the wait after the explosion before the flying view is destroyed.
    /// </summary>
    [System.Serializable]
    public class InstantBlockerRemoverAnimationConfig {
        public int degrees = 45;
        public float tangentLengthFactor = 0.4f;
        public float timePerUnit = 0.36f;
        public float destroyViewDelay = 0.2f;
    }

    class InstantBlockerRemover : Feature, IMatchHandler {
        [Inject] Pool pool;
        [Inject] Round round;
        [Inject] Explosions explosions;
        [Inject] HitEntity hitEntity;
        [Inject] ViewFactory viewFactory;
        [Inject] Sounds sounds;
        [Inject] DelayedActionSystem delayedAction;
        [Inject] Grid grid;
        [Inject] FlyToTargetController flyToTargetController;
        [Inject] BoardView boardView;
        [Inject] Configuration configuration;

        private InstantBlockerRemoverAnimationConfig animationConfig {
            get { return configuration.core.animations.instantBlockerRemover; }
        }

        readonly EntityList targets = new EntityList();

        readonly AssetProxy<GameObject> instantBlockerRemoverPrefab = AssetLoader.LoadLater("FX/InstantBlockerRemover", ".prefab");

        public void HandleMatch(Entity entityToReplace, Match match) {

            GameObject view = viewFactory.ShowFxAtPosition(instantBlockerRemoverPrefab, entityToReplace.gridPosition);

            flyToTargetController.FlyToBezier(
                    (FlyTo flyto, float time) => { return FindTarget(match, flyto); },
                    view.transform,
                    entityToReplace.position,
                    animationConfig.degrees,
                    animationConfig.tangentLengthFactor,
                    animationConfig.timePerUnit)
                .OnTargetReached((FlyTo flyto) => {
                    explosions.Explode(flyto.target.entity, false, 1, 0.4f);

                    if(view != null){
                        delayedAction.After(animationConfig.destroyViewDelay, () => {
                            Obj.Destroy(flyto.view.gameObject);
                        });
                    }
                });

            match.showMergeAnimation = true;
        }

        FlyToTarget FindTarget(Match match, FlyTo flyto) {
            Entity targetEntity = null;

            // Entities in the match are excluded by both criteria, and blockers must also be
            // hitable with hitpoints left.
            System.Func<Entity, bool> criteriaWithBlocking = e => e.blocking && e.hitable && e.hitpoints > 0 && !match.entities.Contains(e);
            System.Func<Entity, bool> criteriaWithoutBlocking = e => e.canMatch && !match.entities.Contains(e);

            if (flyto.target != null){
                targets.Set(criteriaWithBlocking);

                if (targets.Count == 0) {
                    targets.Set(criteriaWithoutBlocking);
                }

                if(targets.Count > 0) { 
                    // When a target is already set, the candidate with the smallest CrudeDistance
                    // to the current target's cell is taken. OrderBy keeps list order on ties, so
                    // the first listed candidate wins.
                    targetEntity = targets.OrderBy(t => t.gridPosition.CrudeDistance(flyto.target.entity.gridPosition)).First();
                }

            } else {
                // Without a target, one random candidate is drawn: blockers first, otherwise
                // matchable entities.
                targets.SetRandom(criteriaWithBlocking, 1);

                if (targets.Count == 0) {
                    targets.SetRandom(criteriaWithoutBlocking, 1);
                }

                if(targets.Count > 0) { 
                    targetEntity = targets[0];
                }
            }
            
            return targetEntity != null ? new FlyToTarget(targetEntity) : null;
        }
    }
}
