using System.Diagnostics;
using PuzzleCore;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;


namespace alsanor.switchcraft.gameplay
{
    public class CI_WinCommand : BaseCommand
    {
        [Conditional("CI")]
        public void CI_Execute()
        {
            Round round = Injector.Get<Round>();

	        // enabled cheat only if player is still playing and round is not won
	        if (round.playing)
	        {
				//only one move is left
				round.movesMade = round.availableMoves - 1;
				round.ShowMoves();

				var objectiveSystem = Injector.Get<ObjectiveSystem>();
				objectiveSystem.WinLevel();
	        }
        }
    }
}
