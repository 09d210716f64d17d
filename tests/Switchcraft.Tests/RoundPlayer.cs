using System.Linq;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;
using Alsanor.Services.Tracking;
using PuzzleCore;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A player who plays rounds: from a progress saved where the game reads it back (its PlayerPrefs
    /// backup), started from the launcher, who taps through the hub into a level and swaps on the board.</summary>
    public abstract class RoundPlayer : Player
    {
        const string BackupKey = "PPBACKUP_user_progress";

        protected RoundPlayer() => Tracking.events.Clear();

        /// <summary>Alice at the level, past the intro and the chapter announcements, with the boosters of that level
        /// unlocked (none in stock).</summary>
        protected static UserProgress AtLevel(int level, int coins = 3500)
        {
            var progress = new UserProgress { name = "Alice", coins = coins };
            progress.featuresUnlocked.Add(UnlockableFeatures.JOURNAL);
            progress.storyProgress.currency = level - 1;
            progress.storyProgress.currentChapter = level >= 3 ? 2 : 1;
            progress.storyProgress.GetQuestProgress("01_00_Intro").isCompleted = true;
            progress.storyProgress.GetChapterProgress(1).sawAnnouncement = true;
            progress.storyProgress.GetChapterProgress(2).sawAnnouncement = true;
            foreach (var (type, at) in new[] { ("TileDestroy", 2), ("LineAndBombPreGame", 2), ("RainbowPreGame", 3), ("DoubleObjectiveRemoverGemPreGame", 3) })
                progress.boosters.Add(new Booster { type = type, index = progress.boosters.Count, unlocked = level >= at });
            return progress;
        }

        protected static void Save(UserProgress progress)
        {
            PlayerPrefs.SetString(BackupKey, FormatVersionedData.Serialize(progress.ToFormatVersionedData()));
            PlayerPrefs.Save();
        }

        protected static UserProgress Saved() =>
            UserProgress.FromFormatVersionedData(FormatVersionedData.Deserialize(PlayerPrefs.GetString(BackupKey)));

        /// <summary>Starts the game with the progress and taps Play in the hub: the round is set up, its tutorial
        /// (if any) on the screen.</summary>
        protected static void PlayLevel(UserProgress progress)
        {
            Save(progress);
            Program.Start(SceneTable.Launcher);
            Tap("startLevelButton/button", "HubStartLevelDialogRoot/startButton");
            Run(4f);
        }

        /// <summary>Reads the tutorial to its last page and closes it: the round starts.</summary>
        protected static void CloseTutorial()
        {
            while (Program.Show().Contains("[GameplayTutorialRoot/continueButton]")) Tap("GameplayTutorialRoot/continueButton");
            Tap("GameplayTutorialRoot/closeButton");
            Run(1f);
        }

        /// <summary>Taps the named objects one after the other, each once it is on the screen and takes taps (within
        /// ten seconds), letting the game settle after each.</summary>
        protected static void Tap(params string[] names)
        {
            foreach (var name in names)
            {
                string result;
                for (int i = 0; (result = Program.Click(name)) != "" && i < 100; i++) Run(0.1f);
                Assert.Equal("", result);
                Run(0.5f);
            }
        }

        /// <summary>The screen once it shows the text (the game runs up to ten seconds for it).</summary>
        protected static string ScreenWith(string text)
        {
            for (int i = 0; i < 100 && !Program.Show().Contains(text); i++) Run(0.1f);
            return Program.Show();
        }

        /// <summary>Drags a gem onto its neighbour (or taps a cell: the same cell twice) and lets the board settle.</summary>
        protected static void Swap(params int[] cells)
        {
            Assert.Equal("", Program.Swap(cells));
            Run(3f);
        }

        /// <summary>Makes a move the board offers, once it is at rest if the round runs, as a player who spots one.</summary>
        protected static void SwapAnyMove()
        {
            PossibleMove Find() => PuzzleCore.Injector.Get<FindMatches>().FindPossibleMove(PuzzleCore.Injector.Get<Grid>().items);
            PossibleMove move = null;
            for (int i = 0; i < 100 && (!PuzzleCore.Injector.Get<Core>().EntitiesSettled || (move = Find()) == null); i++) Run(0.1f);
            move = move ?? Find();
            Swap(move.origin.gridPosition.x, move.origin.gridPosition.y, move.target.gridPosition.x, move.target.gridPosition.y);
        }

        /// <summary>The code of a board cell as the screen shows it (x from the left, y from the bottom).</summary>
        protected static string Cell(int x, int y)
        {
            var row = Program.Show().Split('\n').Single(l => l.StartsWith("  " + y.ToString().PadLeft(2) + " |"));
            return row.Substring(row.IndexOf('|') + 1).Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[x];
        }

        protected static string[] Tracked(string call) =>
            Tracking.events.Where(e => e.call == call).Select(e => string.Join(",", e.parameters.Select(p => p.Key + "=" + p.Value))).ToArray();
    }
}
