/*
 * One test waits for the idle hint and follows it. The other checks that a designed board without
 * a move is reshuffled before play.
 */
using System.Linq;
using PuzzleCore;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A hint after the board has rested a while, and a reshuffle when it offers no move.</summary>
    public class ReshuffleAndHintTests : RoundPlayer
    {
        /// <summary>
        /// Hinted board views are those whose current animation name starts with the hint
        /// animation's name.
        /// </summary>
        static EntityView[] Hinted() =>
            UnityEngine.Object.FindObjectsOfType<EntityView>().Where(v => v.CurrentAnimation != null && v.CurrentAnimation.StartsWith(Animations.Hint)).ToArray();

        [Fact]
        public void AfterFiveIdleSecondsAGemNudgesTowardsAMoveThatTheBoardTakes()
        {
            PlayLevel(1);
            CloseTutorial();

            // None at 3 seconds; the loop then allows up to 2 more seconds, in tenths, for the
            // hint to start.
            Run(3f);
            Assert.Empty(Hinted());
            for (int i = 0; i < 20 && Hinted().Length == 0; i++) Run(0.1f);
            var hinted = Assert.Single(Hinted());

            var from = hinted.entity.gridPosition;
            // The name is the hint prefix, one separator, then "dx,dy"; e.g. a suffix of 1,0 means
            // a swap with the cell to the right.
            var towards = hinted.CurrentAnimation.Substring(Animations.Hint.Length + 1).Split(',').Select(int.Parse).ToArray();
            Swap(from.x, from.y, from.x + towards[0], from.y + towards[1]);
            Assert.Contains("board, moves left 19:", Program.Show());
            Assert.Empty(Hinted());
        }

        [Fact]
        public void ABoardWithoutAMoveIsReshuffledAtTheStartIntoOneThatHasOne()
        {
            PlayLevel(8);
            // Cells are read row by row on the 5×5 board: x = i % 5, y = i / 5 from the bottom.
            string Board() => string.Join(" ", Enumerable.Range(0, 25).Select(i => Cell(i % 5, i / 5)));
            var designed = Board();
            Assert.Equal("o2 o3 o1 o2 o3 o1 o2 o3 o1 o2 o3 o1 o2 o3 o1 o2 o3 o1 o2 o3 o1 o2 o3 o1 o2", designed);

            CloseTutorial();
            Run(2f);
            Assert.NotEqual(designed, Board());
            SwapAnyMove();
            Assert.Contains("board, moves left 14:", Program.Show());
            // Giving up ends the round, so round_end is tracked with its reshuffle count.
            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/yesButton");
            Assert.Contains(Tracked("round_end"), e => e.Contains("reshuffles=1,"));
        }
    }
}
