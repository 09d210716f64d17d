using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>H3: the journal sells the next quests for stars.</summary>
    public class JournalTests : HubPlayer
    {
        [Fact]
        public void AQuestBoughtWithAStarPlaysAndTheHubCountsTheStarSpent()
        {
            Save(Progress(stars: 1));
            Program.Start(SceneTable.Launcher);

            Tap("journalButton/button");
            var screen = Program.Show();
            Assert.Contains("JournalRoot/titleLabel: Chapter 1", screen);
            Assert.Contains("questPanelPrefab(Clone)/label: Find your planner", screen);
            Assert.Contains("questPanelPrefab(Clone)/questPriceLabel: 1", screen);

            Tap("doQuestButton");
            Assert.Contains("Have you seen your planner?", Program.Show());
            Tap("continueButton", "planner", "findObjectMinigamePanel/continueButton", "continueButton", "continueButton");

            Assert.Contains("storyProgressCurrencyPanel/amountLabel: 0", Program.Show());
            var story = Saved().storyProgress;
            Assert.Equal((0, 1), (story.currency, story.currencySpent));
            Assert.True(story.IsQuestComleted("01_01_FindYourPlanner"));
        }
    }
}
