/*
 * Turns short matches that touch blocks into a bomb created with argument 2, and four-entity
 * matches into one with argument 1. The block check runs first, so it wins when both hold.
 */
namespace PuzzleCore
{
    internal class BombFirecracker : Feature
    {
        [Inject]
        private Bomb bomb;

        [Priority(-100)]
        public bool OnProcessMatch(Match match)
        {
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

            return false;
        }
    }
}
