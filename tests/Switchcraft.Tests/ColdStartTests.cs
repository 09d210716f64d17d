using System.IO;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The program starts from the launcher scene, as the host starts it, and reaches the hub.</summary>
    public class ColdStartTests : Player
    {
        [Fact]
        public void ANewPlayerStartsInTheHubWithTheFirstQuestTalking()
        {
            Program.Start(SceneTable.Launcher);

            var screen = Program.Show();
            // Five lives is the number the bundled configs give, as ConfigsTests also expects once
            // fetched configs are dropped.
            Assert.Contains("livesPanel/amountLabel: 5", screen);
            Assert.Contains("[startLevelButton/button]", screen);
            Assert.Contains("Welcome to our school.", screen);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }
    }
}
