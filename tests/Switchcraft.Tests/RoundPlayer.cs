using System;
using System.Linq;
using alsanor.switchcraft.application;
using Alsanor.Services.Tracking;
using PuzzleCore;
using Switchcraft.Host;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A player who plays rounds: started from the launcher, taps through the hub into a level and swaps on
    /// the board.</summary>
    public abstract class RoundPlayer : Player
    {
        /// <summary>
        /// Tracking events are static and outlive a test, so each player starts with none and
        /// Tracked sees only its own rounds.
        /// </summary>
        protected RoundPlayer() => Tracking.events.Clear();

        /// <summary>Starts the game with Alice at the level (in chapter 2 from level 3, where its levels begin, past its
        /// opening conversation), changed as given, and taps Play in the hub: the round is set up, its tutorial (if any) on the screen.</summary>
        protected void PlayLevel(int level, int coins = 3500, Action<UserProgress> change = null)
        {
            // From level 3 the player is in chapter 2 with its first quest done; without that
            // quest its conversation would stand between the hub and Play.
            Launch(Alice(level, chapter: level >= 3 ? 2 : 1, coins: coins, questsDone: level >= 3 ? new[] { "02_00_NewTerm" } : null, change: change));
            Tap("startLevelButton/button", "HubStartLevelDialogRoot/startButton");
            Run(4f);
        }

        /// <summary>Reads the tutorial to its last page and closes it: the round starts.</summary>
        protected void CloseTutorial()
        {
            // Capped at 20 taps, so a continue button that never goes away cannot keep the test
            // looping.
            for (int i = 0; i < 20 && Program.Show().Contains("[GameplayTutorialRoot/continueButton]"); i++) Tap("GameplayTutorialRoot/continueButton");
            Tap("GameplayTutorialRoot/closeButton");
            Run(1f);
        }

        /// <summary>The screen once it shows the text (the game runs up to ten seconds for it).</summary>
        protected static string ScreenWith(string text)
        {
            // The screen comes back even if the text never appears; the caller's assertion then
            // fails on it.
            for (int i = 0; i < 100 && !Program.Show().Contains(text); i++) Run(0.1f);
            return Program.Show();
        }

        /// <summary>Drags a gem onto its neighbour (or taps a cell: the same cell twice) and lets the board settle.</summary>
        protected static void Swap(params int[] cells)
        {
            // Any text back from Program.Swap fails the test.
            Assert.Equal("", Program.Swap(cells));
            Run(3f);
        }

        /// <summary>Makes a move the board offers, once it is at rest if the round runs, as a player who spots one.</summary>
        protected static void SwapAnyMove()
        {
            PossibleMove Find() => PuzzleCore.Injector.Get<FindMatches>().FindPossibleMove(PuzzleCore.Injector.Get<Grid>().items);
            PossibleMove move = null;
            // Find runs only once the board has settled, because of the short-circuit; the wait is
            // at most 100 steps of 0.1 s.
            for (int i = 0; i < 100 && (!PuzzleCore.Injector.Get<Core>().EntitiesSettled || (move = Find()) == null); i++) Run(0.1f);
            // If the wait ran out, the board is searched once more as it stands.
            move = move ?? Find();
            Swap(move.origin.gridPosition.x, move.origin.gridPosition.y, move.target.gridPosition.x, move.target.gridPosition.y);
        }

        /// <summary>The code of a board cell as the screen shows it (x from the left, y from the bottom).</summary>
        protected static string Cell(int x, int y)
        {
            // Rows are labelled with two spaces and y right-aligned to two characters; for
            // example, y = 3 gives "   3 |". Single fails unless exactly one row matches.
            var row = Program.Show().Split('\n').Single(l => l.StartsWith("  " + y.ToString().PadLeft(2) + " |"));
            return row.Substring(row.IndexOf('|') + 1).Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[x];
        }

        /// <summary>
        /// Each event becomes "key=value" pairs joined by commas, so a search for "level=1," cannot
        /// match level=10.
        /// </summary>
        protected static string[] Tracked(string call) =>
            Tracking.events.Where(e => e.call == call).Select(e => string.Join(",", e.parameters.Select(p => p.Key + "=" + p.Value))).ToArray();
    }
}
