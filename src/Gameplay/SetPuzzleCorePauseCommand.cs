/*
 * Pauses or resumes the PuzzleCore round by setting both active and playing to the opposite of
 * isPaused.
 */
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class SetPuzzleCorePauseCommand : BaseCommand
    {
        public void Execute(bool isPaused)
        {
            var puzzleCoreRound = PuzzleCore.Injector.Get<PuzzleCore.Round>();
            puzzleCoreRound.active = !isPaused;
            puzzleCoreRound.playing = !isPaused;
        }
    }
}
