using System;
using System.Linq;
using alsanor.switchcraft.application;
using Alsanor.Services.Tracking;
using FyberPlugin;
using PuzzleCore;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A5: rewarded video ads in the journal: who may watch, the daily cap and its reset, the ad, its coins
    /// and the reward dialog.</summary>
    public class VideoAdsTests : Player
    {
        /// <summary>A player at level 2 (where journal ads unlock), past the booster tutorials, changed as given, starts
        /// while the ad network has ads or not, and opens the journal once the ad service has warmed up.</summary>
        static string OpenJournal(bool adsAvailable, Action<UserProgress> change = null)
        {
            Restart();
            App.Store(p =>
            {
                p.storyProgress.currency = 1;
                p.boosters.Add(new Booster { type = "TileDestroy", unlocked = true });
                p.boosters.Add(new Booster { type = "LineAndBombPreGame", unlocked = true });
                change?.Invoke(p);
            });
            Fyber.adsAvailable = adsAvailable;
            try
            {
                Program.Start(SceneTable.Launcher);
                Program.Run(10);
                App.Tap("journalButton/button");
                return Program.Show();
            }
            finally
            {
                Fyber.adsAvailable = false;
            }
        }

        [Fact]
        public void AWatchedJournalAdRewardsItsCoinsInTheRewardDialog()
        {
            Tracking.events.Clear();
            Assert.Contains("[videoAdPanel/button]", OpenJournal(true));
            Fyber.adsAvailable = true;
            try
            {
                App.Tap("videoAdPanel/button");
                Program.Run(1);
                Assert.Contains("VideoAdsRewardRoot/coinsRewardLabel: 20", Program.Show());
                App.Tap("claimRewardButton");
                Program.Run(2);
            }
            finally
            {
                Fyber.adsAvailable = false;
            }

            var screen = Program.Show();
            Assert.DoesNotContain("VideoAdsRewardRoot", screen);
            Assert.Contains("coinsPanel/amountLabel: 3520", screen);
            Assert.Equal(1, App.Saved().videoAdsInventory.journalVideoAdsToday);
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
            Assert.DoesNotContain("videoAdPanel", OpenJournal(true, p => { p.videoAdsInventory.journalVideoAdsToday = 5; p.videoAdsInventory.nextVideoAdCapsResetTime = DateTime.Now.AddHours(1); }));

            Assert.Contains("[videoAdPanel/button]", OpenJournal(true, p => { p.videoAdsInventory.journalVideoAdsToday = 5; p.videoAdsInventory.nextVideoAdCapsResetTime = DateTime.Now.AddHours(-1); }));
            var inventory = App.Saved().videoAdsInventory;
            Assert.Equal(0, inventory.journalVideoAdsToday);
            Assert.Equal(2, inventory.nextVideoAdCapsResetTime.Hour);
            Assert.True(inventory.nextVideoAdCapsResetTime > DateTime.Now);
        }

        [Fact]
        public void WatchingMoreFromTheRewardDialogRewardsAgainUntilTheCap()
        {
            Assert.Contains("[videoAdPanel/button]", OpenJournal(true, p => { p.videoAdsInventory.journalVideoAdsToday = 3; p.videoAdsInventory.nextVideoAdCapsResetTime = DateTime.Now.AddHours(1); }));
            Fyber.adsAvailable = true;
            try
            {
                App.Tap("videoAdPanel/button");
                Program.Run(1);
                App.Tap("watchMoreButton");
                Program.Run(3);
                Assert.DoesNotContain("watchMoreButton", Program.Show());
                App.Tap("claimRewardButton");
                Program.Run(2);
            }
            finally
            {
                Fyber.adsAvailable = false;
            }

            Assert.Contains("coinsPanel/amountLabel: 3540", Program.Show());
            Assert.Equal(5, App.Saved().videoAdsInventory.journalVideoAdsToday);
        }
    }
}
