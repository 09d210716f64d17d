/*
 * Each test saves a progress built by Alice, often changed by Lives, starts the game from the
 * launcher and taps through the hub. It then checks the screen text from Program.Show and the
 * progress the game saved back. Together the tests cover the life put at risk when a round starts,
 * the refill timer and the lives shop, which falls back to the coin shop.
 */
using System.Linq;
using Alsanor.Services.Tracking;
using alsanor.switchcraft.hub;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A level puts a life at risk; lives refill over time or in the lives shop, which sends a player
    /// short of coins to the coin shop.</summary>
    public class LivesTests : Player
    {
        [Fact]
        public void ALevelPutsALifeAtRiskThatIsLostWhenTheRoundIsLeftUnfinished()
        {
            Launch(Alice());
            // Starting the round marks a life at risk, but the amount stays at 5 until the round
            // is resolved.
            Tap("startLevelButton/button", "startButton");

            var lives = Saved().lives;
            Assert.True(lives.isAtRiskOfLosingLife);
            Assert.Equal(5, lives.amount);

            // Restart leaves the round unfinished while the save folder stays, so the next
            // launcher start takes the risked life: 4 left, and a new half-hour timer shown as
            // 29:xx.
            Restart();
            Program.Start(SceneTable.Launcher);

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 4", screen);
            Assert.Matches(@"livesPanel/timerLabel: 29:\d\d", screen);
            Assert.False(Saved().lives.isAtRiskOfLosingLife);
        }

        [Fact]
        public void LivesComeBackOneEachHalfHourUpToTheMaximum()
        {
            // Two lives, the next due 31 minutes ago: that one and the one after it (due a minute
            // ago) are both in, giving 4, and the next is due in 29 minutes, shown as 28:5x.
            Launch(Alice(change: Lives(2, nextInMinutes: -31)));

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 4", screen);
            Assert.Contains("livesPanel/timerLabel: 28:5", screen);

            Restart();
            // Five hours back is ten half-hours, but the amount stops at the maximum of 5 and the
            // timer reads Full.
            Launch(Alice(change: Lives(4, nextInMinutes: -5 * 60)));

            Assert.Contains("livesPanel/amountLabel: 5", Program.Show());
            Assert.Contains("livesPanel/timerLabel: Full", Program.Show());
        }

        [Fact]
        public void WithoutLivesTheShopRefillsThemForCoinsOrOpensTheCoinShop()
        {
            // A refill costs 900, so 1000 coins leave 100.
            Launch(Alice(coins: 1000, change: Lives(0, nextInMinutes: 10)));

            Tap("startLevelButton/button");
            Assert.Contains("LivesShopRoot/refillPriceLabel: 900", Program.Show());
            Tap("refillLivesButton");

            Assert.NotNull(UnityEngine.Object.FindObjectOfType<HubStartLevelDialogRoot>());
            Assert.Equal(100, Saved().coins);
            Assert.Equal(5, Saved().lives.amount);

            Restart();
            // Clearing the events lets Single below see only this launch's coin-shop event.
            Tracking.events.Clear();
            // One coin short of the 900 refill price.
            Launch(Alice(coins: 899, change: Lives(0, nextInMinutes: 10)));

            Tap("livesPanel/button", "refillLivesButton");

            var screen = Program.Show();
            Assert.Contains("CoinShopRoot/titleLabel: Out of coins!", screen);
            Assert.DoesNotContain("ci_buyButton", screen);
            Assert.Contains("livesPanel/amountLabel: 0", screen);
            Assert.Equal("lives", Tracking.events.Single(e => e.call == "event" && (string)e.parameters["type"] == "open_coin_shop").parameters["param"]);
        }
    }
}
