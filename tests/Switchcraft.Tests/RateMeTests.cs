/*
 * Level 6 is won in one swap and the game returns to the hub, with the configured level set to 6.
 */
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The rate-me dialog, in the hub after a round once the player is past the configured level.</summary>
    public class RateMeTests : RoundPlayer
    {
        [Fact]
        public void PastItsLevelARoundBackToTheHubAsksOnceForARatingWhichOpensTheStoreOrIsDismissed()
        {
            Application.openedUrls.Clear();
            // The fetched config sets the level past which the dialog may appear.
            ConfigsTests.Fetched(c => c["general"]["showRateMeAfterLevel"] = 6);
            WinLevel6();
            Tap("RateMeDialogRoot/giveRatingButton");
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=net.example.switchcraft" }, Application.openedUrls);
            Assert.Contains(Tracked("event"), e => e.StartsWith("param=rate_me,type=send_feedback"));
            Assert.DoesNotContain("RateMeDialogRoot", Program.Show());

            Restart();
            WinLevel6();
            // A second win after a restart shows no dialog, because it asks only once.
            Assert.DoesNotContain("RateMeDialogRoot", Program.Show());

            Restart();
            // Deleting this key lets the dialog appear again.
            PlayerPrefs.DeleteKey("PLAYER_PREFS_LOCAL_HISTORY");
            WinLevel6();
            Tap("RateMeDialogRoot/noButton");
            Assert.DoesNotContain("RateMeDialogRoot", Program.Show());
            // Dismissing opens no URL, so the one from the first rating stays the only one.
            Assert.Single(Application.openedUrls);
        }

        /// <summary>Wins level 6 with its one swap and goes back to the hub.</summary>
        void WinLevel6()
        {
            PlayLevel(6);
            // The dialog never shows on entering the round, only back in the hub.
            Assert.DoesNotContain("RateMeDialogRoot", Program.Show());
            CloseTutorial();
            Swap(2, 2, 3, 2);
            Run(25f);
            Tap("GameplayVictoryDialogRoot/continueButton");
            Run(2f);
        }
    }
}
