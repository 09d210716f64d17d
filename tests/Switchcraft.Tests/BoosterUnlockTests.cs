/*
 * Checks the booster unlock at level two. A player whose boosters were all locked sees one unlock
 * dialog per booster in turn, and closing them saves the first two boosters unlocked with their
 * free amounts while the third stays locked; the test then opens the level start and checks the
 * pre-game booster badge.
 */
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The boosters unlock at their tutorial level, each with its free amount and a dialog.</summary>
    public class BoosterUnlockTests : Player
    {
        [Fact]
        public void AtLevelTwoItsBoostersUnlockOneDialogEachWithTheirFreeAmounts()
        {
            // The change locks every booster in the saved player, so reaching level two has
            // boosters left to unlock.
            Launch(Alice(level: 2, change: p => p.boosters.ForEach(b => b.unlocked = false)));

            Assert.Contains("BoosterUnlockedDialogRoot/descriptionLabel: Destroys the tile you tap, whatever lies on it.", Program.Show());
            Tap("BoosterUnlockedDialogRoot/closeButton");
            // A second of play after each close lets the next dialog show before the screen is
            // read.
            Run(1f);
            Assert.Contains("BoosterUnlockedDialogRoot/descriptionLabel: Start the level with a line gem and a bomb gem on the board.", Program.Show());
            Tap("BoosterUnlockedDialogRoot/closeButton");
            Run(1f);
            Assert.DoesNotContain("BoosterUnlockedDialogRoot", Program.Show());

            var boosters = Saved().boosters;
            Assert.Equal((true, 3), (boosters[0].unlocked, boosters[0].amount));
            Assert.Equal((true, 2), (boosters[1].unlocked, boosters[1].amount));
            // The third booster is not unlocked at level two and gets no free amount.
            Assert.Equal((false, 0), (boosters[2].unlocked, boosters[2].amount));
            Tap("startLevelButton/button");
            Assert.Contains("boosterButtonPrefab(Clone)/amountBadgeLabel: 2", Program.Show());
            Run(2f);
            // Assert.Single with a predicate requires exactly one container to match: its selected
            // badge fully shown, its amount label hidden by a clear colour and its scale back at
            // one.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<alsanor.switchcraft.hub.PreGameBoosterBadgesContainer>(),
                b => b.badgeSelectedCanvasGroup.alpha == 1f && b.badgeAmountLabel.color == UnityEngine.Color.clear && b.transform.localScale.Equals(UnityEngine.Vector3.one));
        }
    }
}
