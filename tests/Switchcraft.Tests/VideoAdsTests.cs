using System;
using System.Linq;
using alsanor.switchcraft.application;
using Alsanor.Services.Tracking;
using FyberPlugin;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Rewarded video ads in the journal: who may watch, the daily cap and its reset, the ad, its coins
    /// and the reward dialog.</summary>
    public class VideoAdsTests : Player
    {
        /// <summary>A player at level 2 (where journal ads unlock), past the booster tutorials, changed as given, starts
        /// while the ad network has ads or not, and opens the journal once the ad service has warmed up.</summary>
        string OpenJournal(bool adsAvailable, Action<UserProgress> change = null)
        {
            // Each call starts a fresh run, so two journals in one test do not share progress and
            // Saved() reads this run's save.
            Restart();
            WithAds(adsAvailable, () =>
            {
                Launch(Alice(level: 2, change: change));
                // Gives the ad service time to warm up, so the journal sees whether an ad is
                // available.
                Program.Run(10);
                Tap("journalButton/button");
            });
            return Program.Show();
        }

        /// <summary>Watches the journal's video ad (the network has one), does what is given in the reward dialog and
        /// claims the reward.</summary>
        void WatchAd(Action inRewardDialog) => WithAds(true, () =>
        {
            Tap("videoAdPanel/button");
            Program.Run(1);
            inRewardDialog();
            Tap("claimRewardButton");
            Program.Run(2);
        });

        /// <summary>A change to the progress: the videos watched today, the daily cap's reset due in so many hours.</summary>
        static Action<UserProgress> Watched(int today, int resetInHours) =>
            p => { p.videoAdsInventory.journalVideoAdsToday = today; p.videoAdsInventory.nextVideoAdCapsResetTime = DateTime.Now.AddHours(resetInHours); };

        /// <summary>Plays while the ad network has ads or not; it has none afterwards.</summary>
        static void WithAds(bool available, Action play)
        {
            Fyber.adsAvailable = available;
            try
            {
                play();
            }
            finally
            {
                // Reset even when the play throws, so the next test starts with no ads.
                Fyber.adsAvailable = false;
            }
        }

        [Fact]
        public void AWatchedJournalAdRewardsItsCoinsInTheRewardDialog()
        {
            // Cleared so only this test's video_ads events are counted.
            Tracking.events.Clear();
            Assert.Contains("[videoAdPanel/button]", OpenJournal(true));
            WatchAd(() => Assert.Contains("VideoAdsRewardRoot/coinsRewardLabel: 20", Program.Show()));

            var screen = Program.Show();
            Assert.DoesNotContain("VideoAdsRewardRoot", screen);
            // The 20 coins from the dialog are added to the balance.
            Assert.Contains("coinsPanel/amountLabel: 3520", screen);
            Assert.Equal(1, Saved().videoAdsInventory.journalVideoAdsToday);
            // One watch logs exactly a start and then an end.
            Assert.Equal(new object[] { "start", "end" }, Tracking.events.Where(e => e.call == "video_ads").Select(e => e.parameters["user_action"]));
        }

        [Fact]
        public void NoVideoIsOfferedWithoutAnAdOrBelowItsLevel()
        {
            Assert.DoesNotContain("videoAdPanel", OpenJournal(false));
            Assert.DoesNotContain("videoAdPanel", OpenJournal(true, p => p.storyProgress.currency = 0));
        }

        [Fact]
        public void TheDailyCapEndsTheVideosUntilItsResetTime()
        {
            // 5 today is the cap; with the reset an hour away, no video is offered.
            Assert.DoesNotContain("videoAdPanel", OpenJournal(true, Watched(5, resetInHours: 1)));

            // With the reset time passed, the count restarts at 0 and the next reset is set to a
            // future 2 o'clock.
            Assert.Contains("[videoAdPanel/button]", OpenJournal(true, Watched(5, resetInHours: -1)));
            var inventory = Saved().videoAdsInventory;
            Assert.Equal(0, inventory.journalVideoAdsToday);
            Assert.Equal(2, inventory.nextVideoAdCapsResetTime.Hour);
            Assert.True(inventory.nextVideoAdCapsResetTime > DateTime.Now);
        }

        [Fact]
        public void WatchingMoreFromTheRewardDialogRewardsAgainUntilTheCap()
        {
            Assert.Contains("[videoAdPanel/button]", OpenJournal(true, Watched(3, resetInHours: 1)));
            WatchAd(() =>
            {
                Tap("watchMoreButton");
                Program.Run(3);
                // The second ad reaches the cap of 5, so the dialog stops offering more.
                Assert.DoesNotContain("watchMoreButton", Program.Show());
            });

            // Two ads of 20 each: 40 over the starting balance.
            Assert.Contains("coinsPanel/amountLabel: 3540", Program.Show());
            Assert.Equal(5, Saved().videoAdsInventory.journalVideoAdsToday);
        }
    }
}
