/*
 * Whole rounds are played through the RoundPlayer helpers. Each test launches or starts a level,
 * taps UI paths in order, and advances time with Run. It then checks three things: the text dump
 * from Program.Show(), the progress returned by Saved(), and the events from Tracked. The tests
 * cover starting a round and winning one. They also cover running out of moves, pausing, giving up
 * and retrying, which decide whether the life put at risk on Play is kept or lost.
 */
using System.Linq;
using Switchcraft.Host;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A round as the app plays it, from the hub's Play to its end.</summary>
    public class RoundTests : RoundPlayer
    {
        [Fact]
        public void PlayInTheHubPutsALifeAtRiskAndSetsUpTheRoundBehindItsObjectivesAndTutorial()
        {
            Launch(Alice());
            Tap("startLevelButton/button", "HubStartLevelDialogRoot/startButton");
            ScreenWith("board, moves left");
            Run(0.5f);
            // Half a second after Play, the objective preview shows its target of 12. A few
            // seconds later the tutorial covers it, which is why the next check waits 3 more
            // seconds.
            Assert.Contains("objectivePrefab/amountLabel: 12", Program.Show());
            Run(3f);

            var screen = Program.Show();
            Assert.Contains("GameplayTutorialRoot/title: Match 3", screen);
            // While the tutorial is open, the objective and moves views are hidden, but the board
            // dump already counts 20 moves.
            Assert.DoesNotContain("objectivePrefab", screen);
            Assert.DoesNotContain("MovesView", screen);
            Assert.Contains("board, moves left 20:", screen);
            Assert.Contains("objective Gem Red: 0/12", screen);
            var grid = PuzzleCore.Injector.Get<PuzzleCore.Grid>();
            // Checks every cell of the 7×7 board, with column i % 7 and row i / 7; for example, i
            // = 9 gives (2, 1). The check passes only if no match already exists when the round
            // begins.
            Assert.All(Enumerable.Range(0, 49), i => Assert.Null(PuzzleCore.Injector.Get<PuzzleCore.FindMatches>().FindMatchAtPosition(new PuzzleCore.IntVector2(i % 7, i / 7), grid.items)));
            // The life is put at risk as soon as the round is set up, before any move is made.
            Assert.True(Saved().lives.isAtRiskOfLosingLife);
            Assert.Contains(Tracked("round_start"), e => e.Contains("level=1,"));

            CloseTutorial();
            screen = Program.Show();
            Assert.Contains("MovesView/movesValue: 20", screen);
            Assert.Contains("LevelLabelView/textLabel: Level / 1", screen);
            SwapAnyMove();
            Assert.Contains("MovesView/movesValue: 19", Program.Show());
            // After the first swap and its refill, no cell prints as exactly "o" or "."; the regex
            // is anchored, so longer codes such as "o3" pass.
            Assert.All(Enumerable.Range(0, 49), i => Assert.DoesNotMatch("^(o|\\.)$", Cell(i % 7, i / 7)));
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        [Fact]
        public void AWinPaysCoinsAStarAndLastHurrahCoinsKeepsTheLifeAndTheVictoryDialogLeadsToTheHub()
        {
            PlayLevel(6);
            CloseTutorial();

            Swap(2, 2, 3, 2);
            // 25 seconds lets the cascades, the win and the conversion of leftover moves into
            // coins finish before the dialog is read.
            Run(25f);

            var screen = Program.Show();
            Assert.Contains("objective LineGem None: 2/2", screen);
            Assert.Contains("GameplayVictoryDialogRoot/storyCurrencyRewardLabel: 1", screen);
            var saved = Saved();
            // Takes the number after ": " on the one line that contains coinsRewardLabel; Single
            // throws if no line or several lines match.
            int coins = int.Parse(screen.Split('\n').Single(l => l.Contains("coinsRewardLabel")).Split(": ")[1]);
            // The saved balance must be the 3500 the player starts with plus exactly the coins the
            // dialog shows.
            Assert.Equal(3500 + coins, saved.coins);
            Assert.True(coins > 50, "the last hurrah turns the 9 moves left into coins");
            Assert.Equal(6, saved.storyProgress.currency);
            // A win leaves all 5 lives and clears the at-risk flag, so the risked life is kept.
            Assert.Equal(5, saved.lives.amount);
            Assert.False(saved.lives.isAtRiskOfLosingLife);

            Tap("GameplayVictoryDialogRoot/continueButton");
            Run(2f);
            screen = Program.Show();
            Assert.Contains("storyProgressCurrencyPanel/amountLabel: 6", screen);
            // Back in the hub, the panels show the same totals that were saved.
            Assert.Contains("coinsPanel/amountLabel: " + (3500 + coins), screen);
            Assert.DoesNotContain("board, moves left", screen);
        }

        [Fact]
        public void OutOfMovesSellsFiveMovesForCoinsOpensTheCoinShopWhenShortAndAGiveUpCostsTheLife()
        {
            PlayLevel(3, coins: 600);
            CloseTutorial();

            // Level 3 has 5 moves, so five swaps use them all up and open the out-of-moves dialog.
            for (int i = 0; i < 5; i++) SwapAnyMove();
            Assert.Contains("GameplayOutOfMovesDialogRoot/extraMovesPriceLabel: 500", ScreenWith("GameplayOutOfMovesDialogRoot"));
            Tap("GameplayOutOfMovesDialogRoot/buyExtraMovesButton");
            Assert.Contains("MovesView/movesValue: 5", Program.Show());
            // 600 coins minus the 500 price leaves 100.
            Assert.Equal(100, Saved().coins);

            for (int i = 0; i < 5; i++) SwapAnyMove();
            // With 100 coins, buying the 500-coin moves opens the coin shop instead.
            Tap("GameplayOutOfMovesDialogRoot/buyExtraMovesButton");
            Assert.Contains("CoinShopRoot", Program.Show());
            // Closing the shop returns to the out-of-moves dialog, whose give-up button ends the
            // round.
            Tap("CoinShopRoot/closeButton", "GameplayOutOfMovesDialogRoot/giveUpButton");

            Assert.Contains("HubStartLevelDialogRoot/startButtonLabel: Retry", Program.Show());
            // Giving up turns the risked life into a lost one: 5 becomes 4.
            Assert.Equal(4, Saved().lives.amount);
            // The round's end event records the 5 moves that were bought.
            Assert.Contains(Tracked("round_end"), e => e.Contains("mvs_xtra=5"));
            Tap("HubStartLevelDialogRoot/closeButton");
            Run(2f);
            Assert.Contains("livesPanel/amountLabel: 4", Program.Show());
        }

        [Fact]
        public void PauseResumesOrGivesUpAfterAskingAndRetryStartsTheLevelAgainWithAnotherLifeThatPausesTheSame()
        {
            PlayLevel(1);
            CloseTutorial();

            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/resumeButton");
            SwapAnyMove();
            // Answering no in the give-up dialog closes the pause dialog as well and keeps the
            // round going.
            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/noButton");
            Assert.DoesNotContain("GameplayPauseDialogRoot", Program.Show());
            SwapAnyMove();
            // Two swaps from 20 leave 18.
            Assert.Contains("MovesView/movesValue: 18", Program.Show());

            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/yesButton");
            Assert.Contains("HubStartLevelDialogRoot/startButtonLabel: Retry", Program.Show());
            Assert.Contains(Tracked("round_end"), e => e.Contains("move=2,"));
            Tap("HubStartLevelDialogRoot/startButton");
            Run(4f);

            var screen = Program.Show();
            Assert.Contains("GameplayTutorialRoot/title: Match 3", screen);
            Assert.Contains("board, moves left 20:", screen);
            var saved = Saved();
            // The first give-up cost one life (5 to 4); Retry puts another at risk without taking
            // it yet.
            Assert.Equal(4, saved.lives.amount);
            Assert.True(saved.lives.isAtRiskOfLosingLife);

            CloseTutorial();
            Tap("GameplayRoot/pauseButton");
            // After the retry, exactly one resume button shows, so the pause dialog is not stacked
            // twice.
            Assert.Single(Program.Show().Split('\n'), l => l.Contains("[GameplayPauseDialogRoot/resumeButton]"));
            Tap("GameplayPauseDialogRoot/resumeButton");
            SwapAnyMove();
            Assert.Contains("MovesView/movesValue: 19", Program.Show());
            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/yesButton");
            // The second give-up takes the retried life: 4 becomes 3.
            Assert.Equal(3, Saved().lives.amount);
        }

        [Fact]
        public void BackInTheHubAfterARoundANameTypedInTheSettingsIsSaved()
        {
            PlayLevel(1);
            CloseTutorial();
            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/yesButton",
                "HubStartLevelDialogRoot/closeButton", "settingsButton", "playerNameInputPanel/inputField");
            TextEntry.Type("Maya");
            Tap("playerNameInputPanel/confirmationButton");

            Assert.Equal("Maya", Saved().name);
        }

        [Fact]
        public void ARetryWithoutLivesOffersTheLivesShopAndClosingItLeadsBackToTheHub()
        {
            // One life with the next due in 30 minutes, so the give-up below leaves none.
            PlayLevel(1, change: Lives(1, nextInMinutes: 30));
            CloseTutorial();
            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/giveUpButton", "GameplayGiveUpDialogRoot/yesButton");
            Assert.Equal(0, Saved().lives.amount);

            // Start with no lives opens the lives shop in place of a new round.
            Tap("HubStartLevelDialogRoot/startButton");
            Assert.Contains("[LivesShopRoot/refillLivesButton]", Program.Show());
            Tap("LivesShopRoot/closeButton");
            Run(3f);

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 0", screen);
            Assert.DoesNotContain("board, moves left", screen);
            // Closing the shop lands on the bare hub, with no board and no start dialog.
            Assert.DoesNotContain("HubStartLevelDialogRoot", screen);
        }
    }
}
