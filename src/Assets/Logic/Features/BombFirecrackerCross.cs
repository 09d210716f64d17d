/*
 * Turns matches into bombs or a cross remover. It forwards triggers to CrossRemover so the
 * removers it creates can fire.
 */
namespace PuzzleCore
{
    internal class BombFirecrackerCross : Feature
    {
        [Inject]
        private Bomb bomb;

        [Inject]
        private CrossRemover crossRemover;

        [Priority(-100)]
        public bool OnProcessMatch(Match match)
        {
            // The checks run in order and the first that holds claims the match, so the block case
            // outranks the line-count cases.
            if (match.blockCount > 0 && match.totalLineLength < 5)
            {
                bomb.Create(match.activeEntity.gridPosition, 2);
                return true;
            }

            if (match.entitiesInLines == 4)
            {
                bomb.Create(match.activeEntity.gridPosition, 1);
                return true;
            }

            // Only a single straight line of five gets a cross remover. Five-entity matches spread
            // over several lines fall through and return false.
            if (match.entitiesInLines == 5 && match.lineCount == 1)
            {
                crossRemover.Create(match.activeEntity.gridPosition);
                return true;
            }

            return false;
        }

        public bool OnTrigger(Entity e, TriggerType type)
        {
            return crossRemover.OnTrigger(e, type);
        }
    }
}
