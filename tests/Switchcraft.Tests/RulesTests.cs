using System.Linq;
using PuzzleCore;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The rules jobs P2-P4 rest on, through Switchcraft's features on the core's feature bus.</summary>
    public class RulesTests : Board
    {
        static bool OnBoard(string type, EntityColor color) =>
            grid.items.Cast<Entity>().Any(e => e != null && e.type == type && e.color == color);

        [Fact]
        public void FourInALineMakeALineGem()
        {
            Start(Design(5, 10, "o2|o3|o4|o5", "o3|o4|o1|o2", "o1|o1|o2|o1", "o4|o5|o3|o4"));

            Swap(2, 2, 2, 1);
            Settle();

            Assert.True(OnBoard("LineGem", EntityColor.Red));
            Assert.Equal(1, round.tracking.lineGem.created);
        }

        [Fact]
        public void FiveInALineMakeARainbow()
        {
            Start(Design(5, 10, "o2|o3|o4|o5|o6", "o3|o4|o1|o2|o3", "o1|o1|o2|o1|o1", "o4|o5|o3|o4|o5"));

            Swap(2, 2, 2, 1);
            Settle();

            Assert.Contains(grid.items.Cast<Entity>(), e => e != null && e.type == "Rainbow");
            Assert.Equal(1, round.tracking.rainbow.created);
        }

        [Fact]
        public void AMatchedLineGemClearsItsRow()
        {
            Start(Design(5, 10, "o1|o2|o3|o4|o5", "o3|H1|o4|o5|o2", "o2|o1|o5|o3|o4"));
            var row = Enumerable.Range(0, 5).Select(x => grid.GetItem(x, 1)).ToList();

            Swap(0, 2, 1, 2);
            Settle();

            Assert.All(row, e => Assert.DoesNotContain(e, grid.items.Cast<Entity>()));
            Assert.Equal(1, round.tracking.lineGem.triggered);
        }

        [Fact]
        public void ABoardWithNoMoveLeftIsReshuffled()
        {
            Start(Design(5, 10, "o1|o2|o3|o4", "o3|o4|o1|o2", "o1|o2|o3|o4", "o3|o4|o1|o2"));
            var findMatches = Injector.Get<FindMatches>();
            var gems = grid.items.Cast<Entity>().Where(e => e != null).ToList();
            var cells = Cells();
            Assert.False(findMatches.HasPossibleMove(grid.items));

            Run(3f);

            Assert.True(findMatches.HasPossibleMove(grid.items));
            Assert.NotEqual(cells, Cells());
            Assert.Equal(gems.OrderBy(e => e.id), grid.items.Cast<Entity>().Where(e => e != null).OrderBy(e => e.id));
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 4; y++)
                    Assert.Null(findMatches.FindMatchAtPosition(new IntVector2(x, y), grid.items));
        }

        [Fact]
        public void IceHoldsItsGemUntilAMatchBreaksItAndCountsTowardTheIceObjective()
        {
            var level = Design(5, 1, "o2|o3|o4|o5", "o3|o4|o5|o2", "o1|o1|o2|o1", "o4|o5|o3|o4");
            level.covers = new[] { "", "", "", "i1|  |  |  ", "" };
            level.objectives[0].type = "Ice";
            level.objectives[0].color = EntityColor.None;
            Start(level);
            var frozen = grid.GetItem(0, 1);

            Swap(0, 1, 0, 2);
            Settle();
            Assert.Same(frozen, grid.GetItem(0, 1));
            Assert.Equal(5, round.movesLeft);

            Swap(2, 1, 3, 1);
            Settle();
            Run(1f);

            Assert.Null(grid.GetCover(0, 1));
            Assert.Equal(1, objective.currentAmount);
            Assert.Equal(GameResult.Won, Injector.Get<User>().state.gameResult);
        }
    }
}
