/*
 * One booster in stock is chosen in the start dialog, and the test then reads the board and the
 * round_start tracking.
 */
using System.Linq;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A pre-game booster chosen in the start dialog is placed on the board as the round starts.</summary>
    public class PreGameBoosterTests : RoundPlayer
    {
        [Fact]
        public void TheChosenLineAndBombBoosterPutsALineGemAndABombGemOnTheBoard()
        {
            // At level 2 Alice has this booster unlocked; one is put in stock.
            Launch(Alice(level: 2, change: p => p.boosters.Find(b => b.type == "LineAndBombPreGame").amount = 1));
            Tap("startLevelButton/button", "boosterButtonPrefab(Clone)/button", "HubStartLevelDialogRoot/startButton");
            Run(4f);
            CloseTutorial();
            Run(2f);

            // All 64 cells of the 8×8 board, where H or V marks a line gem and b a bomb.
            var cells = Enumerable.Range(0, 8).SelectMany(x => Enumerable.Range(0, 8).Select(y => Cell(x, y))).ToList();
            Assert.Single(cells, c => c[0] == 'H' || c[0] == 'V');
            Assert.Single(cells, c => c[0] == 'b');
            Assert.Contains(Tracked("round_start"), e => e.Contains("bst_bomb_line_used=1"));
            Assert.Equal(0, Saved().boosters.Find(b => b.type == "LineAndBombPreGame").amount);
        }
    }
}
