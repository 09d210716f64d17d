using System;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>P6 in the staging build (--environment STAGING): a round offers its event stream to share; the upload
    /// fails offline and the button is given back.</summary>
    public class ShareEventStreamTests : RoundPlayer, IDisposable
    {
        /// <summary>
        /// Set for every test of this class, so each round runs in the staging environment.
        /// </summary>
        public ShareEventStreamTests() => Program.Options("--environment", "STAGING");

        public new void Dispose()
        {
            // The environment is static; it is reset before the base dispose so later tests don't
            // run in staging.
            Program.environment = null;
            base.Dispose();
        }

        [Fact]
        public void TheShareButtonOfARoundTriesTheUploadAndIsGivenBack()
        {
            PlayLevel(1);
            CloseTutorial();

            Assert.Equal("", Program.Click("ShareEventStreamButton/button"));
            // The button is hidden while the upload is tried.
            Assert.DoesNotContain("[ShareEventStreamButton/button]", Program.Show());
            Run(1f);
            Assert.Contains("[ShareEventStreamButton/button]", Program.Show());
            Assert.Contains("Error: Failed to create a gist: Cannot resolve destination host", log);
        }
    }
}
