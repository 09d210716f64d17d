using System;
using System.Linq;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.SBS;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The player's progress as the game keeps it (the local store and its PlayerPrefs backup), and taps.</summary>
    static class App
    {
        /// <summary>Taps the named object and lets the game settle, as the host does.</summary>
        public static void Tap(string name)
        {
            Assert.Equal("", Program.Click(name));
            Program.Run(0.5f);
        }

        /// <summary>Stores a player past the intro, with the journal open, changed as given.</summary>
        public static void Store(Action<UserProgress> change = null) => new SbsLocalStorage(false).Save("user_progress", New(change).ToFormatVersionedData());

        public static UserProgress New(Action<UserProgress> change = null)
        {
            var progress = new UserProgress();
            progress.featuresUnlocked.Add("JOURNAL");
            progress.storyProgress.GetQuestProgress("01_00_Intro").isCompleted = true;
            change?.Invoke(progress);
            return progress;
        }

        public static UserProgress Saved() => UserProgress.FromFormatVersionedData(new SbsLocalStorage(false).Load("user_progress"));

        public static UserProgress Backup() =>
            UserProgress.FromFormatVersionedData(FormatVersionedData.Deserialize(PlayerPrefs.GetString("PPBACKUP_user_progress")));
    }

    /// <summary>A2: progress loads (local store, PlayerPrefs backup, new player), saves and syncs with the backend.</summary>
    public class ProgressTests : Player
    {
        [Fact]
        public void ANewPlayersProgressIsSavedAndTheNextStartLoadsIt()
        {
            Program.Start(SceneTable.Launcher);
            Assert.Equal(3500, App.Saved().coins);
            Assert.Equal(5, App.Backup().lives.amount);

            Restart();
            App.Store(p => p.coins = 1234);
            Program.Start(SceneTable.Launcher);

            Assert.Contains("coinsPanel/amountLabel: 1234", Program.Show());
            Assert.Single(log, l => l.EndsWith("Creating new UserProgress"));
        }

        [Fact]
        public void WithoutTheLocalStoreTheBackupIsLoadedAndStoredAgain()
        {
            PlayerPrefs.SetString("PPBACKUP_user_progress", FormatVersionedData.Serialize(App.New(p => p.coins = 777).ToFormatVersionedData()));
            PlayerPrefs.Save();

            Program.Start(SceneTable.Launcher);

            Assert.Contains("coinsPanel/amountLabel: 777", Program.Show());
            Assert.Contains("Warning: Using PlayerPrefs backup for progress", log);
            Assert.Equal(777, App.Saved().coins);
        }

        [Fact]
        public void ASignedInPlayersSyncFailsQuietlyOfflineAndKeepsTheLocalProgress()
        {
            ErrorAnalytics.reports.Clear();
            Authentication.serverUserId = "user-1";
            try
            {
                App.Store(p => p.coins = 42);
                Program.Start(SceneTable.Launcher);

                Assert.Equal("user-1", Authentication.GetUserContext().user_id);
                Assert.Contains("Log: Breadcrumb: WriteDataToServer failed", log);
                Assert.Empty(ErrorAnalytics.reports);
                Assert.Equal(42, App.Saved().coins);
            }
            finally
            {
                Authentication.serverUserId = null;
                Authentication.Logout();
                Alsanor.Services.Tracking.Tracking.sbsUserId = null;
            }
        }
    }
}
