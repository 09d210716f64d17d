using System.Linq;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>P2: special gems made by a match and set off by a swap, inside the app's round.</summary>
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
    }
}
