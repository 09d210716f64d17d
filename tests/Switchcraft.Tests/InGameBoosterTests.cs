/*
 * Plays level 2, buys the tile destroyer in the booster shop and uses it on a tile. It checks the
 * booster and moves labels, the saved coins and booster amount, and the tracked 'boost' actions.
 */
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>An in-game booster bought in the shop during a round and used on a tapped tile.</summary>
    public class InGameBoosterTests : RoundPlayer
    {
        [Fact]
        public void TheTileDestroyerIsBoughtInTheShopThenDestroysTheTappedBlockerWithoutCostingAMove()
        {
            PlayLevel(2);
            CloseTutorial();
            Assert.Contains("BoosterView/label: 0", Program.Show());

            Tap("BoosterView/activateButton");
            var screen = Program.Show();
            Assert.Contains("BoosterShopRoot/titleLabel: Tile Destroyer", screen);
            Assert.Contains("BoosterShopRoot/priceLabel: 900", screen);
            Tap("BoosterShopRoot/buyButton");
            Assert.Contains("BoosterView/label: 3", Program.Show());
            // Paying 900 leaves 2600 coins, so the round started with 3500.
            Assert.Equal(2600, Saved().coins);
            Assert.Equal(3, Saved().boosters.Find(b => b.type == "TileDestroy").amount);

            // Cell(3, 3) reads "s" before use. Any other value afterwards shows that the booster
            // removed that tile.
            Assert.Equal("s", Cell(3, 3));
            Tap("BoosterView/activateButton");
            // Swapping a cell with itself taps that single tile, and the armed booster takes it as
            // its target.
            Swap(3, 3, 3, 3);

            screen = Program.Show();
            Assert.NotEqual("s", Cell(3, 3));
            Assert.Contains("BoosterView/label: 2", screen);
            // Moves still read 25, so using the booster cost no move.
            Assert.Contains("MovesView/movesValue: 25", screen);
            Assert.Equal(2, Saved().boosters.Find(b => b.type == "TileDestroy").amount);
            // Each tracked entry is a comma-separated string that starts with 'action='. Taking
            // the first part and cutting that prefix leaves the action names in order.
            Assert.Equal(new[] { "buy", "use" }, System.Array.ConvertAll(Tracked("boost"), e => e.Split(',')[0].Substring("action=".Length)));
        }
    }
}
