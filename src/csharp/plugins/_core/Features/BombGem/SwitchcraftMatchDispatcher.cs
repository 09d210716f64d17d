/*
 * Picks which special gem a match produces and hands the match to that feature's handler.
 * OnProcessMatch tests the match shape in a fixed priority order, and the first rule that fits
 * wins. HandleMatchIfPossible first picks an entity that one hit would destroy and calls the
 * handler only if one exists. HasPlusOneColor can also add an extra same-colored entity beside a
 * five-line to the match before deciding. IsCrossPattern separates plus and T shapes from L shapes
 * when two lines meet.
 */
using UnityEngine;

namespace PuzzleCore {
    [RequiresFeatures(typeof(LineGem), typeof(BombGem), typeof(XBombGem), typeof(SwappableObjectiveRemover), typeof(Rainbow), typeof(ColorReplacer))]
    public class SwitchcraftMatchDispatcher : Feature {
        [Inject]
        private Configuration configuration;
        [Inject]
        private Round round;
        [Inject]
        private Grid grid;
        [Inject]
        private HitEntity hitEntity;
        [Inject]
        private LineGem lineGem;
        [Inject]
        private BombGem bombGem;
        [Inject]
        private Rainbow rainbow;
        [Inject]
        private ColorReplacer colorReplacer;
        [Inject]
        private SwappableObjectiveRemover swappableObjectiveRemover;
        [Inject]
        private XBombGem xBombGem;
        [Inject]
        private Pool pool;

        /// <summary>
        /// The order sets priority. A five-line with a same-colored neighbour gives a color
        /// replacer, a plain five-line gives a rainbow, blocker matches under five give a blocker
        /// remover, two short lines give an X bomb or a bomb, and a single four-line gives a line
        /// gem. For example, a four-line that also touches a blocker is caught by the blocker rule
        /// first.
        /// </summary>
        public void OnProcessMatch(Match match) {
            if (match.longestLine >= 5 && HasPlusOneColor(match)) {
                HandleMatchIfPossible(match, colorReplacer);
            } else if (match.longestLine >= 5) {
                HandleMatchIfPossible(match, rainbow);
            } else if (match.blockCount > 0 && match.totalLineLength < 5) {
                HandleMatchIfPossible(match, swappableObjectiveRemover);
            } else if (match.lineCount >= 2 && match.longestLine <= 4) {
                if (IsCrossPattern(match)) {
                    HandleMatchIfPossible(match, xBombGem);
                } else {
                    HandleMatchIfPossible(match, bombGem);
                }
            } else if (match.lineCount == 1 && match.totalLineLength == 4) {
                HandleMatchIfPossible(match, lineGem);
            }
        }

        /// <summary>
        /// The last-hurrah supergem is always a bomb gem.
        /// </summary>
        public Entity OnCreateLastHurrahSupergem(Entity previousEntity) {
            return bombGem.Create(previousEntity);
        }
        
        void HandleMatchIfPossible(Match match, IMatchHandler matchHandler) {
            Entity entityToReplace = GetEntityToReplace(match);
            if (entityToReplace != null) {
                matchHandler.HandleMatch(entityToReplace, match);
            }
        }

        /// <summary>
        /// The active entity is preferred. Otherwise the first listed entity that one hit would
        /// destroy is chosen, and null means no gem is created.
        /// </summary>
        Entity GetEntityToReplace(Match match) {
            if (hitEntity.WillDestroyEntityWhenHitPosition(match.activeEntity, 1, match)) {
                return match.activeEntity;
            }
            for (int i = 0; i < match.entities.Count; i++) {
                var entity = match.entities[i];
                if (hitEntity.WillDestroyEntityWhenHitPosition(entity, 1, match)) {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks at the two cells beside the middle of the first line of five or more, across the
        /// line's direction. For example, a non-Right line of 5 at (3,2) has its middle at y 4, so
        /// (2,4) and (4,4) are checked. If no such line exists, both positions stay at zero.
        /// </summary>
        bool HasPlusOneColor(Match match) {
            IntVector2 leftOtherEntityPos = IntVector2.zero;
            IntVector2 rightOtherEntityPos = IntVector2.zero;
         
            Match.Pattern pattern = new Match.Pattern();
            
            for (int i = 0; i < match.patterns.Count; i++) {
                pattern = match.patterns[i];
                if (pattern.type == Match.Pattern.Type.Line && pattern.count >= 5) {
                    if (pattern.lineDirection != Match.Pattern.LineDirection.Right) {
                        leftOtherEntityPos.y = rightOtherEntityPos.y = pattern.pos.y + pattern.count / 2;
                        
                        leftOtherEntityPos.x = pattern.pos.x - 1;
                        rightOtherEntityPos.x = pattern.pos.x + 1;
                    } else {
                        leftOtherEntityPos.x = rightOtherEntityPos.x = pattern.pos.x + pattern.count / 2;
                        
                        leftOtherEntityPos.y = pattern.pos.y - 1;
                        rightOtherEntityPos.y = pattern.pos.y + 1;
                    }
                    break;
                }
            }

            // Short-circuit evaluation means the right side is checked only when the left fails,
            // so at most one entity is added.
            return AddToMatchIfColorMatches(match, grid.GetItemIfValid(leftOtherEntityPos))
                || AddToMatchIfColorMatches(match, grid.GetItemIfValid(rightOtherEntityPos));
        }

        /// <summary>
        /// Has a side effect: a matching entity is added to the match through EnsureEntity before
        /// true is returned.
        /// </summary>
        bool AddToMatchIfColorMatches(Match m, Entity e) {
            if (e != null && e != m.activeEntity && e.color == m.activeEntity.color) {
                m.EnsureEntity(e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares each line pattern with the line before it. The first pair with different
        /// directions decides: true when the crossing lies inside at least one line, false when it
        /// is a shared endpoint of both. For example, a horizontal 3 at (0,0) and a vertical 3 at
        /// (0,0) form an L and give false. A horizontal 3 at (0,1) and a vertical 3 at (1,0) cross
        /// in the middle and give true.
        /// </summary>
        bool IsCrossPattern(Match m) {
            Match.Pattern? regularMatchpattern = null;
            foreach (var pattern in m.patterns) {
                if (pattern.type == Match.Pattern.Type.Line) {
                    if (regularMatchpattern != null) {
                        Match.Pattern p1 = regularMatchpattern.Value;
                        Match.Pattern p2 = pattern;
                        if (p1.lineDirection != p2.lineDirection) {
                            if (p1.lineDirection == Match.Pattern.LineDirection.Right) {
                                return (p1.pos.y != p2.pos.y && p1.pos.y != p2.pos.y + p2.count - 1) ||
                                       (p1.pos.x != p2.pos.x && p1.pos.x + p1.count - 1 != p2.pos.x);
                            } else {
                                return (p1.pos.x != p2.pos.x && p1.pos.x != p2.pos.x + p2.count - 1) ||
                                       (p1.pos.y != p2.pos.y && p1.pos.y + p1.count - 1 != p2.pos.y);
                            }
                        }
                    }

                    regularMatchpattern = pattern;
                }
            }
            
            return false;
        }
    }
}
