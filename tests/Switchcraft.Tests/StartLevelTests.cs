/*
 * Tests the hub's start-level dialog. It shows the level's number, its class and its objectives.
 * Its booster button opens a shop, and buying there spends coins and adds boosters to the saved
 * progress. Play puts a life at risk and loads the gameplay scene. Without lives, Play opens the
 * lives shop instead. Past a chapter's last level, no Play button is offered.
 */
using alsanor.switchcraft.gameplay;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The start-level dialog from the hub, its pre-game boosters, and Play.</summary>
    public class StartLevelTests : Player
    {
        [Fact]
        public void PlayShowsTheLevelSellsABoosterThenSpendsALifeAndStartsGameplay()
        {
            Launch(Alice(level: 2));

            Tap("startLevelButton/button");
            var screen = Program.Show();
            Assert.Contains("HubStartLevelDialogRoot/levelLabel: Level 2", screen);
            Assert.Contains("HubStartLevelDialogRoot/classNameLabel: Spells Class", screen);
            Assert.Contains("objectivePrefab/amountLabel: ", screen);
            // Level 2 is not marked as a hard level.
            Assert.False(Object.FindObjectOfType<alsanor.switchcraft.hub.HubStartLevelDialogRoot>().hardLebelIndicator.activeSelf);

            // The dialog is given 1.5 seconds before its booster button is tapped.
            Run(1.5f);
            Tap("boosterButtonPrefab(Clone)/button");
            Assert.Contains("BoosterShopRoot/titleLabel: Line and Bomb", Program.Show());
            Tap("buyButton");
            Assert.Equal(2600, Saved().coins);
            // After the purchase, the player holds 3 of this pre-game booster.
            Assert.Equal(3, Saved().boosters.Find(b => b.type == "LineAndBombPreGame").amount);

            Tap("startButton");
            Run(2f);
            // Play marks the life as at risk and a GameplayRoot exists two seconds later.
            Assert.True(Saved().lives.isAtRiskOfLosingLife);
            Assert.NotNull(Object.FindObjectOfType<GameplayRoot>());
            Assert.Contains("Log: Breadcrumb: Starting level 2", log);
        }
    
        [Fact]
        public void WithoutLivesPlayOpensTheLivesShopAndPastTheChaptersLastLevelThereIsNoPlay()
        {
            // With zero lives and the next one 20 minutes away, Play skips the dialog and opens
            // the lives shop.
            Launch(Alice(level: 2, change: Lives(0, nextInMinutes: 20)));
            Tap("startLevelButton/button");
            var screen = Program.Show();
            Assert.Contains("LivesShopRoot", screen);
            Assert.DoesNotContain("HubStartLevelDialogRoot", screen);

            Restart();
            Launch(Alice(level: 3));
            screen = Program.Show();
            Assert.Contains("storyProgressCurrencyPanel/amountLabel: 2", screen);
            // At level 3, with 2 of the story currency, the hub offers no start-level button.
            Assert.DoesNotContain("[startLevelButton/button]", screen);
        }
    }
}
