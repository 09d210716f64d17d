/*
 * A CI-only command that uses up every remaining move of the current round and refreshes the move
 * display; calls to CI_Execute are kept only when the CI symbol is defined.
 */
using System.Diagnostics;
using PuzzleCore;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;


namespace alsanor.switchcraft.gameplay
{
    public class CI_OutOfMovesCommand : BaseCommand
    {
        [Conditional("CI")]
        public void CI_Execute()
        {
            Round round = Injector.Get<Round>();

            round.movesMade = round.availableMoves;
            round.ShowMoves();
        }
    }
}
