using System;
using System.Linq;
using Alsanor.Services.Tracking;
using alsanor.switchcraft.hub;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A4: a level puts a life at risk; lives refill over time or in the lives shop, which sends a player
    /// short of coins to the coin shop.</summary>
    public class LivesTests : Player
    {
        [Fact]
        public void ALevelPutsALifeAtRiskThatIsLostWhenTheRoundIsLeftUnfinished()
        {
            App.Store();
            Program.Start(SceneTable.Launcher);
            App.Tap("startLevelButton/button");
            App.Tap("startButton");

            var lives = App.Saved().lives;
            Assert.True(lives.isAtRiskOfLosingLife);
            Assert.Equal(5, lives.amount);

            Restart();
            Program.Start(SceneTable.Launcher);

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 4", screen);
            Assert.Contains("livesPanel/timerLabel: 29:5", screen);
            Assert.False(App.Saved().lives.isAtRiskOfLosingLife);
        }

        [Fact]
        public void LivesComeBackOneEachHalfHourUpToTheMaximum()
        {
            App.Store(p => { p.lives.amount = 2; p.lives.nextIncrementTimeTicks = DateTime.UtcNow.AddMinutes(-31).Ticks; });
            Program.Start(SceneTable.Launcher);

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 4", screen);
            Assert.Contains("livesPanel/timerLabel: 28:5", screen);

            Restart();
            App.Store(p => { p.lives.amount = 4; p.lives.nextIncrementTimeTicks = DateTime.UtcNow.AddHours(-5).Ticks; });
            Program.Start(SceneTable.Launcher);

            Assert.Contains("livesPanel/amountLabel: 5", Program.Show());
            Assert.Contains("livesPanel/timerLabel: Full", Program.Show());
        }

        [Fact]
        public void WithoutLivesTheShopRefillsThemForCoinsOrOpensTheCoinShop()
        {
            App.Store(p => { p.lives.amount = 0; p.coins = 1000; p.lives.nextIncrementTimeTicks = DateTime.UtcNow.AddMinutes(10).Ticks; });
            Program.Start(SceneTable.Launcher);

            App.Tap("startLevelButton/button");
            Assert.Contains("LivesShopRoot/refillPriceLabel: 900", Program.Show());
            App.Tap("refillLivesButton");

            Assert.NotNull(UnityEngine.Object.FindObjectOfType<HubStartLevelDialogRoot>());
            Assert.Equal(100, App.Saved().coins);
            Assert.Equal(5, App.Saved().lives.amount);

            Restart();
            Tracking.events.Clear();
            App.Store(p => { p.lives.amount = 0; p.coins = 899; p.lives.nextIncrementTimeTicks = DateTime.UtcNow.AddMinutes(10).Ticks; });
            Program.Start(SceneTable.Launcher);

            App.Tap("livesPanel/button");
            App.Tap("refillLivesButton");

            var screen = Program.Show();
            Assert.Contains("CoinShopRoot/titleLabel: Out of coins!", screen);
            Assert.DoesNotContain("ci_buyButton", screen);
            Assert.Contains("livesPanel/amountLabel: 0", screen);
            Assert.Equal("lives", Tracking.events.Single(e => e.call == "event" && (string)e.parameters["type"] == "open_coin_shop").parameters["param"]);
        }
    }
}
