using System.Linq;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>P2: special gems made by a match and set off by a swap, inside the app's round or the level editor's
    /// play-test of a painted board.</summary>
    public class SpecialGemTests : RoundPlayer
    {
        [Fact]
        public void FiveInARowMakeARainbowThatClearsTheColourItIsSwappedWith()
        {
            PlayLevel(5);
            CloseTutorial();

            Swap(2, 3, 2, 2);
            Assert.Equal("r", Cell(2, 2));
            Assert.Contains("objective Gem Green: 0/15", Program.Show());

            int greens = Enumerable.Range(0, 5).SelectMany(x => Enumerable.Range(0, 5).Select(y => Cell(x, y))).Count(c => c == "o3");
            Assert.Equal("o3", Cell(2, 1));
            Swap(2, 2, 2, 1);

            var progress = int.Parse(Program.Show().Split('\n').Single(l => l.Contains("objective Gem Green")).Split(": ")[1].Split('/')[0]);
            Assert.True(progress >= greens, progress + " of " + greens + " greens");
            Assert.NotEqual("r", Cell(2, 2));
            Assert.Contains("board, moves left 13:", Program.Show());
        }

        [Fact]
        public void FourInALineMakeALineGemThatAMatchSetsOffAlongItsLineInTheLevelEditorsPlayTest()
        {
            Program.Start("LevelEditor");
            Tap("Gem BrushGroup Button/button", "BrushGroupPanel/next");
            Program.Swap(0, 0, 1, 0);
            Program.Swap(3, 0, 3, 1);
            Program.Swap(2, 1, 2, 1);
            Program.Swap(5, 0, 5, 0);
            Tap("BrushGroupPanel/next");
            Program.Swap(2, 0, 2, 0);
            Tap("BrushGroupPanel/next");
            Program.Swap(4, 0, 4, 0);
            Run(0.1f);
            Tap("LevelEditorActions/playButton");
            Assert.Contains("   0 |   o1   o1   o2   o1   o3   o1", Program.Show());

            Swap(2, 1, 2, 0);
            Assert.Equal("V1", Cell(2, 0));
            Assert.Equal("o1", Cell(3, 0));
            var above = PuzzleCore.Injector.Get<PuzzleCore.Grid>().GetItem(2, 1);
            Swap(4, 0, 5, 0);
            Assert.DoesNotContain(above, PuzzleCore.Injector.Get<PuzzleCore.Grid>().items.Cast<PuzzleCore.Entity>());
        }
    }
}
