/*
 * Launches a level-2 player with 1234 coins and three lives. It checks the hub labels, the start
 * button's full opacity, the missing decoration slot button and both journal badges.
 */
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The hub shows the player's coins, lives, stars, level and journal badges.</summary>
    public class HubScreenTests : Player
    {
        [Fact]
        public void TheHubShowsTheSavedProgressAndTheJournalBadges()
        {
            // Lives(3, nextInMinutes: 20) gives three lives with the next one due in twenty
            // minutes. Stars keep Alice's default, which the hub shows as 1.
            Launch(Alice(level: 2, coins: 1234, change: Lives(3, nextInMinutes: 20)));

            var screen = Program.Show();
            Assert.Contains("coinsPanel/amountLabel: 1234", screen);
            Assert.Contains("livesPanel/amountLabel: 3", screen);
            Assert.Contains("storyProgressCurrencyPanel/amountLabel: 1", screen);
            Assert.Contains("startLevelButton/levelLabel: 2", screen);
            Assert.Contains("[startLevelButton/button]", screen);
            Assert.Equal(1f, Object.FindObjectOfType<alsanor.switchcraft.hub.HubStartLevelButton>().canvasGroup.alpha);
            // No decoration was added for this player, and the dump has no decoration slot button.
            Assert.DoesNotContain("DecorationSlot/button", screen);
            var journal = Object.FindObjectOfType<HubJournalButton>();
            Assert.True(journal.somethingNewBadge.activeSelf);
            Assert.True(journal.beatableQuestBadge.activeSelf);
        }
    }
}
