using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Board elements in the app's round: a chain, ice and a static blocker (level 4); a swap that matches
    /// nothing swaps back and costs no move.</summary>
    public class BoardElementTests : RoundPlayer
    {
        [Fact]
        public void ASwapWithoutAMatchAndAChainedGemStayAndAMatchBreaksTheIceInItAndTheBlockerBesideIt()
        {
            PlayLevel(4);
            CloseTutorial();

            // Neither swap makes a match: the gem at (0,0) is back in place, and the chained gem
            // at (0,1) keeps its chain.
            Swap(0, 0, 1, 0);
            Assert.Equal("o3", Cell(0, 0));
            Swap(0, 1, 1, 1);
            Assert.Equal("c:o2", Cell(0, 1));
            // Moves left is still 15 after both swaps, so neither one cost a move.
            Assert.Contains("board, moves left 15:", Program.Show());

            Assert.Equal("i:o1", Cell(1, 3));
            Assert.Equal("s", Cell(2, 2));
            // One match here clears the ice at (1,3) and the blocker at (2,2), and that meets both
            // objectives.
            Swap(3, 3, 3, 2);
            var screen = Program.Show();
            Assert.Contains("objective Ice None: 1/1", screen);
            Assert.Contains("objective StaticBlocker None: 1/1", screen);
            Assert.DoesNotContain("i:", Cell(1, 3));
            Assert.NotEqual("s", Cell(2, 2));
            // The board needs time to settle before the victory dialog shows.
            Run(40f);
            Assert.Contains("GameplayVictoryDialogRoot", Program.Show());
        }
    }
}
