#if CI
using System.IO;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>P6 in the app: the testers' build (configuration CI, in the CI environment) saves a round's event
    /// stream, which the host's --playback plays back.</summary>
    [Trait("Build", "CI")]
    public class RoundEventStreamTests : RoundPlayer
    {
        [Fact]
        public void ARoundPlayedInTheAppIsSavedAtTheNextRoundAndPlayedBackFromItsTouchesEndsTheSameWay()
        {
            PlayLevel(6);
            CloseTutorial();
            Swap(2, 2, 3, 2);
            Run(25f);
            var recorded = Program.Show();
            Tap("GameplayVictoryDialogRoot/continueButton", "startLevelButton/button", "HubStartLevelDialogRoot/startButton");
            Run(4f);
            var stream = Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "EventStreams"), "level6_*.stream"));

            Restart();
            Program.Options("--playback", stream);
            PlayLevel(6);
            CloseTutorial();
            Run(25f);

            Assert.True(Engine.isPlayback);
            Assert.Contains("GameplayVictoryDialogRoot", recorded);
            Assert.Equal(recorded, Program.Show());
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }
    }
}
#endif
