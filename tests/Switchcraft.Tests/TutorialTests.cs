/*
 * Pages through level 3's tutorial. Until the tutorial is closed, its dialog blocks other taps and
 * swaps do not use moves. After closing, funnel events are tracked and a swap counts.
 */
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A level's tutorial pages, read before its round starts.</summary>
    public class TutorialTests : RoundPlayer
    {
        [Fact]
        public void TheTutorialPagesOnThenClosesAndOnlyThenTheBoardTakesMoves()
        {
            PlayLevel(3);

            var screen = Program.Show();
            Assert.Contains("GameplayTutorialRoot/title: Bombs", screen);
            Assert.Contains("GameplayTutorialRoot/text: Match gems in an L or T shape to make a bomb.", screen);
            // The first page offers only continue, not close.
            Assert.DoesNotContain("[GameplayTutorialRoot/closeButton]", screen);
            Assert.Equal("'pauseButton' is behind an open dialog", Program.Click("pauseButton"));
            SwapAnyMove();
            // A swap while the tutorial is open leaves all 5 moves.
            Assert.Contains("board, moves left 5:", Program.Show());

            Tap("GameplayTutorialRoot/continueButton");
            screen = Program.Show();
            Assert.Contains("GameplayTutorialRoot/text: Match gems in a cross shape to make an X-bomb.", screen);
            // The last page offers close but no continue.
            Assert.DoesNotContain("[GameplayTutorialRoot/continueButton]", screen);
            Tap("GameplayTutorialRoot/closeButton");
            Run(1f);

            Assert.DoesNotContain("GameplayTutorialRoot", Program.Show());
            Assert.Contains(Tracked("funnel"), e => e.Contains("level3_tap_tutorial"));
            Assert.Contains(Tracked("funnel"), e => e.Contains("level3_finish_tutorial"));
            SwapAnyMove();
            // With the tutorial gone, the same kind of swap takes the count from 5 to 4.
            Assert.Contains("board, moves left 4:", Program.Show());
        }
    }
}
