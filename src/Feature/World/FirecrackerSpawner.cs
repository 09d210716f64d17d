/*
 * For a qualifying match, creates a bomb item at the match's active cell and sends it to the gem
 * that borders the most unfinished objectives. FindTarget scores every untargeted gem by its eight
 * neighbours and keeps the highest score. It marks that gem targeted, so the next spawn has to
 * pick a different one.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

namespace PuzzleCore {
    class FirecrackerSpawner : Feature {
        [Inject] Bomb bomb;
        [Inject] Grid grid;
        [Inject] Round round;
        [Inject] HitEntity hitEntity;

        struct SurroundingObjectiveCount {
            public IntVector2 pos;
            public int value;
        };

        /// <summary>
        /// Scratch list reused by FindTarget. It is cleared at the start of each search and holds
        /// only gems whose score is above zero.
        /// </summary>
        readonly List<SurroundingObjectiveCount> surroundingObjectiveCount = new List<SurroundingObjectiveCount>();
        static readonly IntVector2[] surroundingPositions = new IntVector2[] {
            new IntVector2(-1, -1), new IntVector2( 0, -1), new IntVector2( 1, -1), new IntVector2(-1,  0),
            new IntVector2( 1,  0), new IntVector2(-1,  1), new IntVector2( 0,  1), new IntVector2( 1,  1)
        };

        public bool OnProcessMatch(Match match) {
            if (match.blockCount > 0 && match.totalLineLength < 5) {
                Execute(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The chosen gem is hit before the bomb starts moving to it. If no gem scores, the bomb
        /// stays at pos and nothing is hit.
        /// </summary>
        public void Execute(IntVector2 pos) {
            Entity item = bomb.Create(pos, 1);
            Entity target = FindTarget();
            if (target != null) {
                hitEntity.HitPosition(target, 1);
                item.Move(pos, target.gridPosition, -1);
            }
        }

        Entity FindTarget() {
            surroundingObjectiveCount.Clear();
            for (int y = 0; y < grid.size.y; ++y) {
                for (int x = 0; x < grid.size.x; ++x) {
                    IntVector2 pos = new IntVector2(x, y);
                    Entity entity = grid.GetItem(pos);
                    if (entity != null && entity.type == "Gem" && !entity.targeted) {
                        int score = 0;
                        foreach(IntVector2 neighborOffset in surroundingPositions) {
                            IEnumerable<Entity> entities = grid.GetEntitiesAtPosition(pos + neighborOffset);
                            foreach(Entity neighbor in entities) {
                                // Each neighbouring entity whose objectiveType, or its type when
                                // that is null, matches an objective with currentAmount below
                                // targetAmount adds one. A cell holding two such entities
                                // therefore counts twice, and a gem touching three such entities
                                // scores 3.
                                if(round.objectiveProgress.Any(a => a.type == (neighbor.objectiveType ?? neighbor.type) && a.currentAmount < a.targetAmount)) {
                                    score++;
                                }
                            }
                        }

                        if(score > 0) {
                            surroundingObjectiveCount.Add(new SurroundingObjectiveCount() {
								 pos = pos, value = score
                            });
                        }
                    }
                }
            }

            if(surroundingObjectiveCount.Count > 0) {
                SurroundingObjectiveCount best = surroundingObjectiveCount.MaxBy(a => a.value);
                Entity entity = grid.GetItem(best.pos);
                // Marking the gem keeps it out of later searches, because the scan above skips
                // targeted gems.
                entity.targeted = true;

                return entity;
            }

            return null;
        }
    }
}
