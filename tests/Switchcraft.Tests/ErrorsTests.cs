using System;
using System.Linq;
using alsanor.switchcraft.application;
using alsanor.spiritbubbles.foundation;
using Alsanor.Core.Exceptions.Network;
using Alsanor.Services.ErrorAnalytics;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Exceptions go to the error service; those not whitelisted show the error overlay, whose button
    /// restarts the application.</summary>
    public class ErrorsTests : Player
    {
        [Fact]
        public void AnUnexpectedExceptionAtLaunchShowsTheErrorOverlayWhoseRestartBringsTheHubBack()
        {
            ErrorAnalytics.reports.Clear();
            Save(Alice());
            new SbsLocalStorage(false).Save("user_progress", new FormatVersionedData("{\"coins\": \"lots\"}", 1));
            Program.Start(SceneTable.Launcher);

            Assert.Contains("[ErrorOverlay/restartButton]", Program.Show());
            Assert.DoesNotContain("ci_continueButton", Program.Show());
            var report = ErrorAnalytics.reports.Single();
            Assert.Equal(0, report.meta["whitelisted"]);
            Assert.Contains("Loading Application", report.breadcrumbs);

            Save(Alice());
            Tap("restartButton");
            Program.Run(5);

            var screen = Program.Show();
            Assert.DoesNotContain("ErrorOverlay", screen);
            Assert.Contains("[journalButton/button]", screen);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ApplicationContextBootstrap>());
        }

#if CI
        [Fact, Trait("Build", "CI")]
        public void TheTestersBuildShowsTheExceptionOnTheOverlayWhoseContinueGoesBackToTheGame()
        {
            ErrorAnalytics.reports.Clear();
            Launch(Alice());

            Debug.LogException(new InvalidOperationException("broken"));
            Program.Run(1);

            var report = ErrorAnalytics.reports.Single();
            Assert.Contains("Loading hub", report.breadcrumbs);
            Assert.Equal(3500, report.meta["hac"]);
            Assert.Contains("ci_exceptionPanel/ci_exceptionTextInputField: InvalidOperationException /  / broken", Program.Show());
            Tap("ci_continueButton");
            Assert.DoesNotContain("ci_exceptionPanel", Program.Show());
            Assert.DoesNotContain("ErrorOverlay", Program.Show());
            Tap("journalButton/button");
        }
#endif

        [Fact]
        public void AWhitelistedExceptionIsReportedWithoutTheOverlay()
        {
            ErrorAnalytics.reports.Clear();
            Program.Start(SceneTable.Launcher);

            Debug.LogException(new SbsNetworkingRequestFailedException("offline"));
            Program.Run(1);

            Assert.DoesNotContain("ErrorOverlay", Program.Show());
            Assert.Equal(1, ErrorAnalytics.reports.Single().meta["whitelisted"]);
            Assert.Contains("Log: Breadcrumb: ERR(white) : SbsNetworkingRequestFailedExceptionoffline", log);
        }
    }
}
