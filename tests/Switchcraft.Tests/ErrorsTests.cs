using System;
using System.Linq;
using alsanor.switchcraft.application;
using Alsanor.Core.Exceptions.Network;
using Alsanor.Services.ErrorAnalytics;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A8: exceptions go to the error service; those not whitelisted show the error overlay, whose button
    /// restarts the application.</summary>
    public class ErrorsTests : Player
    {
        [Fact]
        public void AnUnexpectedExceptionShowsTheErrorOverlayWhoseRestartBringsTheHubBack()
        {
            ErrorAnalytics.reports.Clear();
            Launch(Alice());

            Debug.LogException(new InvalidOperationException("broken"));
            Program.Run(1);

            Assert.Contains("[ErrorOverlay/restartButton]", Program.Show());
            Assert.DoesNotContain("ci_continueButton", Program.Show());
            var report = ErrorAnalytics.reports.Single();
            Assert.Equal(0, report.meta["whitelisted"]);
            Assert.Contains("Loading hub", report.breadcrumbs);
            Assert.Equal(3500, report.meta["hac"]);

            Tap("restartButton");
            Program.Run(5);

            var screen = Program.Show();
            Assert.DoesNotContain("ErrorOverlay", screen);
            Assert.Contains("[journalButton/button]", screen);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ApplicationContextBootstrap>());
        }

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
