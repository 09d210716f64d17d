using System;
using System.Collections.Generic;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Services.Tracking;
using Alsanor.Services.Tracking.Parameters;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>P6 share and A8 in a round: an exception in the board's loop reaches the puzzle core's feature bus,
    /// whose uploader tries to upload the round's event stream (offline here), stops the round and shows the error overlay.</summary>
    public class RoundFaultTests : RoundPlayer
    {
        /// <summary>A fault in code the game calls during a move: a tracking parameter provider that throws, once.</summary>
        sealed class FailingProvider : IParameterProvider
        {
            public void AddParametersTo(Dictionary<string, object> data)
            {
                // Removing itself before throwing makes the failure happen once only, so later
                // tracking calls no longer reach it and the move after the overlay can go through.
                Tracking.RemoveParameterProvider(this);
                throw new InvalidOperationException("provider failed");
            }
        }

        [Fact]
        public void AnExceptionDuringAMoveStopsTheRoundTriesToUploadTheStreamAndShowsTheErrorOverlay()
        {
            // Reports are shared between tests, so they are cleared to let the assertion below see
            // only this round's report.
            ErrorAnalytics.reports.Clear();
            PlayLevel(1);
            CloseTutorial();

            Tracking.AddParameterProvider(new FailingProvider());
            SwapAnyMove();
            Run(2f);

            Assert.Contains("[ErrorOverlay/restartButton]", Program.Show());
            Assert.Contains("Error: Failed to create a gist: Cannot resolve destination host", log);
            Assert.Contains(ErrorAnalytics.reports, r => r.errorClass == "[ERROR] System.InvalidOperationException <UPLOADED>");
            // The provider is gone by now, so this move completes and counts.
            SwapAnyMove();
            Assert.Contains("board, moves left 19:", Program.Show());
        }
    }
}
