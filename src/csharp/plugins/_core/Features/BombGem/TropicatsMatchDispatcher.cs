/*
 * Routes a match to the rainbow, bomb, line-gem or blocker-remover handler by its shape, testing
 * rules in priority order. The entity to replace is the active entity or the first one that one
 * hit would destroy. If there is none, no handler runs. Blocker matches are checked last here, so
 * a four-line touching a blocker still yields a line gem.
 */
namespace PuzzleCore {
    public class TropicatsMatchDispatcher : Feature {
        [Inject]
        private HitEntity hitEntity;
        [Inject]
        private LineGem lineGem;
        [Inject]
        private BombGem bombGem;
        [Inject]
        private Rainbow rainbow;
        [Inject]
        private InstantBlockerRemover instantBlockerRemover;

        public void OnProcessMatch(Match match) {
            if (match.longestLine >= 5) {
                HandleMatchIfPossible(match, rainbow);
            } else if (match.lineCount >= 2 && match.longestLine <= 4) {
                HandleMatchIfPossible(match, bombGem);
            } else if (match.lineCount == 1 && match.totalLineLength == 4) {
                HandleMatchIfPossible(match, lineGem);
            } else if (match.blockCount > 0 && match.totalLineLength < 5) {
                HandleMatchIfPossible(match, instantBlockerRemover);
            }
        }

        void HandleMatchIfPossible(Match match, IMatchHandler matchHandler) {
            Entity entityToReplace = GetEntityToReplace(match);
            if (entityToReplace != null) {
                matchHandler.HandleMatch(entityToReplace, match);
            }
        }

        Entity GetEntityToReplace(Match match) {
            if (hitEntity.WillDestroyEntityWhenHitPosition(match.activeEntity, 1, match)) {
                return match.activeEntity;
            }
            for (int i = 0; i < match.entities.Count; i++) {
                Entity entity = match.entities[i];
                if (hitEntity.WillDestroyEntityWhenHitPosition(entity, 1, match)) {
                    return entity;
                }
            }
            return null;
        }
    }
}
