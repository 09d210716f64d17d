using System.Linq;
using PuzzleCore;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Job P1: a level played through the puzzle core as the gameplay scene joins it.</summary>
    public class PlayALevelTests : Board
    {
        // Swapping (2,1) with (3,1) lines up three reds in row 1; swapping (0,0) with (1,0) matches nothing.
        static readonly string[] Rows = { "o2|o3|o4|o5", "o3|o4|o5|o2", "o1|o1|o2|o1", "o4|o5|o3|o4" };

        [Fact]
        public void AShippedLevelLoadsWithEveryCellColouredAndNoMatch()
        {
            Start(LoadLevel("level1"));

            var findMatches = Injector.Get<FindMatches>();
            Assert.Equal(new IntVector2(7, 8), grid.size);
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 7; y++)
                {
                    Assert.True(grid.GetItem(x, y).IsGem() && grid.GetItem(x, y).HasValidColor());
                    Assert.Null(findMatches.FindMatchAtPosition(new IntVector2(x, y), grid.items));
                }
            Assert.True(round.playing);
            Assert.Equal(20, round.movesLeft);
        }

        [Fact]
        public void AValidSwapCountsAMoveRemovesTheMatchAndTheSpawnersRefillTheBoard()
        {
            Start(Design(5, 10, Rows));
            var before = grid.items.Cast<Entity>().ToList();
            var reds = new[] { grid.GetItem(0, 1), grid.GetItem(1, 1), grid.GetItem(3, 1) };
            int moved = 0;
            flow.moveMade.AddListener(() => moved++);

            Swap(2, 1, 3, 1);
            Settle();

            Assert.Equal(1, moved);
            Assert.Equal(4, round.movesLeft);
            Assert.All(reds, red => Assert.DoesNotContain(red, grid.items.Cast<Entity>()));
            Assert.All(Enumerable.Range(0, 4), x => Assert.All(Enumerable.Range(0, 4), y => Assert.True(grid.GetItem(x, y).IsGem())));
            Assert.True(grid.items.Cast<Entity>().Count(e => e != null && !before.Contains(e)) >= 3);
            Assert.True(objective.currentAmount >= 3);
            Assert.True(round.playing);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        [Fact]
        public void TheRoundIsWonWhenTheObjectiveReachesZero()
        {
            Start(Design(5, 3, Rows));
            bool won = false;
            flow.levelWon.AddListener(() => won = true);

            Swap(2, 1, 3, 1);
            Settle();
            Run(1f);

            Assert.True(won);
            Assert.Equal(GameResult.Won, Injector.Get<User>().state.gameResult);
            Assert.False(round.playing);
        }

        [Fact]
        public void WithNoMovesLeftAndTheObjectiveOpenTheRoundEndsOutOfMoves()
        {
            Start(Design(1, 30, Rows));
            bool outOfMoves = false, won = false;
            flow.levelOutOfMoves.AddListener(() => outOfMoves = true);
            flow.levelWon.AddListener(() => won = true);

            Swap(2, 1, 3, 1);
            Settle();
            Run(0.5f);
            Assert.False(outOfMoves);
            Run(1f);

            Assert.True(outOfMoves);
            Assert.False(won);
            Assert.Equal(GameResult.OutOfMoves, Injector.Get<User>().state.gameResult);
        }

        [Fact]
        public void AnInvalidSwapSwapsBackAndCostsNothing()
        {
            Start(Design(5, 10, Rows));
            Entity a = grid.GetItem(0, 0), b = grid.GetItem(1, 0);

            Swap(0, 0, 1, 0);
            Assert.Same(b, grid.GetItem(0, 0));
            Settle();

            Assert.Same(a, grid.GetItem(0, 0));
            Assert.Same(b, grid.GetItem(1, 0));
            Assert.Equal(new UnityEngine.Vector2(0, 0), a.position);
            Assert.Equal(5, round.movesLeft);
            Assert.Equal(0, objective.currentAmount);
            Assert.True(round.playing);
        }
    }
}
