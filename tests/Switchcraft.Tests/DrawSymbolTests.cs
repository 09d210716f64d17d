/*
 * Plays the homeroom quest's draw-symbol minigame with scripted drags on the painting target. It
 * checks the speech text and the single 'symbol' quest event. StartTheMinigame launches a player
 * who has done the first two quests and taps through the journal and the dialogue choices. It also
 * records how many tracking events existed, so SymbolTracked can find the event the minigame
 * logged afterwards. One test wins with two strokes. The other fails three times and then skips.
 */
using System.Linq;
using Alsanor.Services.Tracking;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The draw-symbol minigame of the homeroom quest: the player traces the banishing symbol (an X).</summary>
    public class DrawSymbolTests : Player
    {
        /// <summary>
        /// This is the event count before launch. StartTheMinigame sets it and SymbolTracked reads
        /// it, so StartTheMinigame must run first.
        /// </summary>
        int tracked;

        void StartTheMinigame()
        {
            tracked = Tracking.events.Count;
            Launch(Alice(level: 3, stars: 0, questsDone: new[] { "01_01_FindYourPlanner", "01_02_ConfrontCrystal" }));
            Tap("journalButton/button", "doQuestButton", "continueButton");
            Tap("optionPanelPrefab(Clone)/button#1", "continueButton", "optionPanelPrefab(Clone)/button#1", "continueButton", "continueButton");
            Run(1f);
            Assert.Contains("speechPanel/speechLabel: Trace the symbol with your finger.", Program.Show());
        }

        /// <summary>
        /// Single throws when the minigame logged no 'symbol' event after launch or logged more
        /// than one. Each test therefore also checks that the event is sent exactly once.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> SymbolTracked() =>
            Tracking.events.Skip(tracked).Single(e => e.call == "qst" && (string)e.parameters["action"] == "symbol").parameters;

        [Fact]
        public void TracingTheSymbolWinsAndTheConversationGoesOn()
        {
            StartTheMinigame();

            // The stroke runs from (0.18, 0.84) to (0.80, 0.18), one diagonal of the X. On its own
            // it does not win.
            Program.Drag("painterTarget", 0.18f, 0.84f, 0.80f, 0.18f);
            Assert.DoesNotContain("You did it!", Program.Show());
            // The crossing diagonal completes the X. The win counts as one try, and the skip flag
            // is 0.
            Program.Drag("painterTarget", 0.81f, 0.84f, 0.19f, 0.18f);
            Assert.Contains("speechPanel/speechLabel: You did it!", Program.Show());
            Tap("painterTarget");
            Run(1f);

            Assert.Contains("Impressive, Alice!", Program.Show());
            Assert.Equal((0, 1), ((int)SymbolTracked()["sym_skip"], (int)SymbolTracked()["sym_tries"]));
        }

        [Fact]
        public void AStrokeOffTheSymbolLosesAndAfterTheAllowedTriesThePlayerMaySkip()
        {
            StartTheMinigame();

            // Each attempt is a vertical stroke down the middle, which is off the X. Before each
            // of the three strokes the skip button is still absent, and it only becomes tappable
            // after the third failure.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                Assert.DoesNotContain("skipButton]", Program.Show());
                Program.Drag("painterTarget", 0.5f, 0.95f, 0.5f, 0.05f);
                Assert.Contains("speechPanel/speechLabel: Not quite. Try again!", Program.Show());
                Tap("painterTarget");
            }
            Tap("skipButton");
            Assert.Contains("speechPanel/speechLabel: You did it!", Program.Show());
            Tap("painterTarget");
            Run(1f);

            Assert.Contains("Impressive, Alice!", Program.Show());
            // Three failed strokes plus the skip make four tries, and the skip flag is 1.
            Assert.Equal((1, 4), ((int)SymbolTracked()["sym_skip"], (int)SymbolTracked()["sym_tries"]));
        }
    }
}
