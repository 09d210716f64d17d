/*
 * Turns matches into bombs or cross removers, and forwards triggers to CrossRemover.
 */
namespace PuzzleCore
{
    internal class BombMineCross : Feature
    {
        [Inject]
        private Bomb bomb;

        [Inject]
        private CrossRemover crossRemover;

        [Priority(-100)]
        public bool OnProcessMatch(Match match)
        {
            // Bomb arguments are one higher than in BombFirecracker: 3 for short matches that
            // touch blocks, 2 for four-entity matches.
            if (match.blockCount > 0 && match.totalLineLength < 5)
            {
                bomb.Create(match.activeEntity.gridPosition, 3);
                return true;
            }

            if (match.entitiesInLines == 4)
            {
                bomb.Create(match.activeEntity.gridPosition, 2);
                return true;
            }

            // Unlike BombFirecrackerCross, any five entities in lines qualify, whatever the line
            // count.
            if (match.entitiesInLines == 5)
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
