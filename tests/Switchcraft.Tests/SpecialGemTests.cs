using System.Linq;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Special gems made by a match and set off by a swap, inside the app's round or the level editor's
    /// play-test of a painted board.</summary>
    public class SpecialGemTests : RoundPlayer
    {
        [Fact]
        public void FiveInARowMakeARainbowThatClearsTheColourItIsSwappedWith()
        {
            PlayLevel(5);
            CloseTutorial();

            // Five in a row leave a rainbow, "r", at (2, 2).
            Swap(2, 3, 2, 2);
            Assert.Equal("r", Cell(2, 2));
            Assert.Contains("objective Gem Green: 0/15", Program.Show());

            // Greens ("o3") are counted in the 5×5 lower-left corner before the rainbow is set
            // off; clearing the colour must count at least these.
            int greens = Enumerable.Range(0, 5).SelectMany(x => Enumerable.Range(0, 5).Select(y => Cell(x, y))).Count(c => c == "o3");
            Assert.Equal("o3", Cell(2, 1));
            Swap(2, 2, 2, 1);

            // Parses the done count; for example, "objective Gem Green: 7/15" gives 7.
            var progress = int.Parse(Program.Show().Split('\n').Single(l => l.Contains("objective Gem Green")).Split(": ")[1].Split('/')[0]);
            Assert.True(progress >= greens, progress + " of " + greens + " greens");
            Assert.NotEqual("r", Cell(2, 2));
            Assert.Contains("board, moves left 13:", Program.Show());
        }

        [Fact]
        public void FourInALineMakeALineGemAndAMatchedLineGemClearsItsRowInTheLevelEditorsPlayTest()
        {
            void Paint(params int[] strokes)
            {
                // Each Paint picks the next brush first, so every call paints with a different
                // gem.
                Tap("BrushGroupPanel/next");
                // Strokes come in fours as from-x, from-y, to-x, to-y; the same cell twice paints
                // just that cell.
                for (int i = 0; i < strokes.Length; i += 4)
                {
                    Assert.Equal("", Program.Swap(strokes[i..(i + 4)]));
                    Run(0.1f);
                }
            }
            // The bottom row painted as below, with o3 o3 o1 o2 o3 o4 o1 above it (no cell left for a random spawn to
            // match): the o1 dropped onto the o2 lines up four; the o1 dropped onto the o3 lines up two with the line gem H1.
            Program.Start("LevelEditor");
            Tap("Gem BrushGroup Button/button");
            Paint(0, 0, 1, 0, 3, 0, 3, 0, 2, 1, 2, 1, 5, 0, 5, 0, 6, 1, 6, 1);
            Paint(2, 0, 2, 0, 3, 1, 3, 1);
            Paint(0, 1, 1, 1, 6, 0, 6, 0, 4, 1, 4, 1);
            Paint(4, 0, 4, 0, 5, 1, 5, 1);
            Tap("LineGem BrushGroup Button/button", "BrushGroupPanel/next");
            Paint(7, 0, 7, 0);
            Tap("LevelEditorActions/playButton");
            // Kept so the board can be compared again after a new play-test starts.
            const string painted = "   0 |   o1   o1   o2   o1   o4   o1   o3   H1";
            Assert.Contains(painted, Program.Show());
            Assert.Contains("   1 |   o3   o3   o1   o2   o3   o4   o1", Program.Show());

            Program.Swap(2, 1, 2, 0);
            // Read after only 0.2 s, while the new line gem still stands before the board settles.
            Run(0.2f);
            Assert.Equal("V1", Cell(2, 0));
            Run(3f);
            // Editing and playing again restarts from the painted board.
            Tap("LevelEditorActions/editButton", "LevelEditorActions/playButton");
            Assert.Contains(painted, Program.Show());
            // The entities in cells 0 to 4 of the bottom row are taken before the swap, so their
            // removal by the line gem can be checked.
            var row = Enumerable.Range(0, 5).Select(x => PuzzleCore.Injector.Get<PuzzleCore.Grid>().GetItem(x, 0)).ToList();
            Swap(6, 1, 6, 0);
            Assert.All(row, e => Assert.DoesNotContain(e, PuzzleCore.Injector.Get<PuzzleCore.Grid>().items.Cast<PuzzleCore.Entity>()));
        }
    }
}
