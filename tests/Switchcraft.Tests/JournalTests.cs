/*
 * Drives the journal from the hub. One test buys and plays a quest for a star. One checks which
 * quests are offered, given the finished quests and the recorded consequences. One follows a
 * player short of stars, including a rewarded video that pays coins. Ad availability is a static
 * flag on Fyber, which the last test sets and resets in a finally block.
 */
using System.Linq;
using FyberPlugin;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The journal sells the next quests for stars.</summary>
    public class JournalTests : Player
    {
        [Fact]
        public void AQuestBoughtWithAStarPlaysAndTheHubCountsTheStarSpent()
        {
            Launch(Alice(level: 2));

            Tap("journalButton/button");
            var screen = Program.Show();
            Assert.Contains("JournalRoot/titleLabel: Chapter 1", screen);
            Assert.Contains("questPanelPrefab(Clone)/label: Find your planner", screen);
            Assert.Contains("questPanelPrefab(Clone)/questPriceLabel: 1", screen);
            Assert.Contains("chapterProgressBar/progressLabel: 25%", screen);

            Tap("doQuestButton");
            Assert.Contains("Have you seen your planner?", Program.Show());
            // The taps are continue, the planner object, the minigame's continue and two more
            // continues, which finish the quest dialogue.
            Tap("continueButton", "planner", "findObjectMinigamePanel/continueButton", "continueButton", "continueButton");

            Assert.Contains("storyProgressCurrencyPanel/amountLabel: 0", Program.Show());
            var story = Saved().storyProgress;
            // The star moves from currency to currencySpent: none left and one spent.
            Assert.Equal((0, 1), (story.currency, story.currencySpent));
            Assert.True(story.IsQuestComleted("01_01_FindYourPlanner"));
        }
    
        [Fact]
        public void OnlyQuestsWhosePreviousQuestsAndChoicesAreDoneAreOffered()
        {
            // Each case restarts and launches the same chapter-2 player with a different
            // consequence. Confronting Crystal adds the apology quest ahead of Rosemary's.
            foreach (var (consequence, offered) in new[]
            {
                ("crystal_ignored", new[] { "Talk to Rosemary" }),
                ("crystal_confronted", new[] { "Crystal's apology", "Talk to Rosemary" }),
            })
            {
                Restart();
                Launch(Alice(level: 4, stars: 0, chapter: 2, questsDone: new[] { "01_01_FindYourPlanner", "01_02_ConfrontCrystal", "01_03_GoToHomeroom", "02_00_NewTerm", "02_01_Detention" },
                    change: p => p.storyProgress.AddConsequence(consequence)));

                Tap("journalButton/button");

                // Splitting on ': ' keeps the quest titles in screen order, so Assert.Equal also
                // checks their order.
                var quests = Program.Show().Split('\n').Where(l => l.Contains("questPanelPrefab(Clone)/label: ")).Select(l => l.Split(": ")[1]);
                Assert.Equal(offered, quests);
            }
            // After the loop the crystal_confronted case is on screen, so the second quest button
            // is Rosemary's and opens her dialogue.
            Tap("doQuestButton#2");
            Assert.Contains("I heard you got detention. Are you all right?", Program.Show());
        }

        [Fact]
        public void ShortOfStarsThePlayerIsSentToPlayAndAVideoInTheJournalPaysCoins()
        {
            Launch(Alice(level: 2, stars: 0, questsDone: new[] { "01_01_FindYourPlanner" }));
            Tap("journalButton/button");
            Assert.DoesNotContain("videoAdPanel", Program.Show());
            // Without stars, the quest button leads to the play-more-levels button. That button
            // opens the start dialog for the player's level 2.
            Tap("doQuestButton", "playMoreLevelsButton");
            Run(1.5f);
            Assert.Contains("HubStartLevelDialogRoot/levelLabel: Level 2", Program.Show());
            Tap("HubStartLevelDialogRoot/closeButton");

            Fyber.adsAvailable = true;
            try
            {
                Run(10f);
                Tap("journalButton/button", "videoAdPanel/button");
                Run(2f);
                Assert.Contains("VideoAdsRewardRoot/coinsRewardLabel: 20", Program.Show());
                // The saved total, 3520, is the starting 3500 plus the 20 coins shown.
                Assert.Equal(3520, Saved().coins);
            }
            finally
            {
                // Resetting the static flag in finally keeps ads off for other tests even when an
                // assertion above fails.
                Fyber.adsAvailable = false;
            }
        }
    }
}
