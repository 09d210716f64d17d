using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.SBS;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Progress loads (local store, PlayerPrefs backup, new player), saves and syncs with the backend.</summary>
    public class ProgressTests : Player
    {
        [Fact]
        public void ANewPlayersProgressIsSavedAndTheNextStartLoadsIt()
        {
            // With nothing saved, the game creates a new progress (3500 coins, 5 lives) and writes
            // it to both the store and the backup.
            Program.Start(SceneTable.Launcher);
            Assert.Equal(3500, Saved().coins);
            Assert.Equal(5, Saved(backup: true).lives.amount);

            Restart();
            Launch(Alice(coins: 1234));

            Assert.Contains("coinsPanel/amountLabel: 1234", Program.Show());
            // Only the first start logged a new progress; the second loaded Alice's.
            Assert.Single(log, l => l.EndsWith("Creating new UserProgress"));
        }

        [Fact]
        public void WithoutTheLocalStoreTheBackupIsLoadedAndStoredAgain()
        {
            // Only the backup is written, so the local store is empty at start.
            Save(Alice(coins: 777), backupOnly: true);

            Program.Start(SceneTable.Launcher);

            Assert.Contains("coinsPanel/amountLabel: 777", Program.Show());
            Assert.Contains("Warning: Using PlayerPrefs backup for progress", log);
            // After falling back to the backup, the game writes the progress to the local store
            // again.
            Assert.Equal(777, Saved().coins);
        }

        [Fact]
        public void ASignedInPlayersSyncFailsQuietlyOfflineAndKeepsTheLocalProgress()
        {
            ErrorAnalytics.reports.Clear();
            // A server user id makes Alice signed in, so a sync is tried; with no backend it fails
            // as a breadcrumb, with no error report.
            Authentication.serverUserId = "user-1";
            try
            {
                Launch(Alice(coins: 42));

                Assert.Equal("user-1", Authentication.GetUserContext().user_id);
                Assert.Contains("Log: Breadcrumb: WriteDataToServer failed", log);
                Assert.Empty(ErrorAnalytics.reports);
                Assert.Equal(42, Saved().coins);
            }
            finally
            {
                // These statics are put back so later tests start signed out.
                Authentication.serverUserId = null;
                Authentication.Logout();
                Alsanor.Services.Tracking.Tracking.sbsUserId = null;
            }
        }
    }
}
