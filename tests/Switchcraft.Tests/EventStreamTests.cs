using System.Collections.Generic;
using PuzzleCore;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Job P6: a round recorded to the engine's event stream and played back after a restart.</summary>
    public class EventStreamTests : Board
    {
        /// <summary>Plays the shipped five-move level to its end, each time the board settles taking the first move
        /// the core finds; returns the board after the start and after each move, then the result.</summary>
        List<string> PlayLevel3(bool saveStream)
        {
            Start(LoadLevel("level3"), saveStream);
            var boards = new List<string> { Cells() };
            while (round.playing && round.movesLeft > 0)
            {
                Settle();
                var move = Injector.Get<FindMatches>().FindPossibleMove(grid.items);
                if (move == null) break;
                Injector.Get<ExecuteMoveController>().Execute(move);
                Settle();
                boards.Add(Cells() + " moves left " + round.movesLeft + ", " + objective.currentAmount + " of " + objective.targetAmount);
            }
            Run(2f);
            boards.Add(Injector.Get<User>().state.gameResult.ToString());
            return boards;
        }

        [Fact]
        public void ARecordedRoundPlayedBackEndsTheSameWay()
        {
            var recorded = PlayLevel3(saveStream: true);
            engine.SaveStream();
            var stream = engine.timeline.path;
            Assert.True(System.IO.File.Exists(stream));

            Restart();
            PlayerPrefs.SetString(EnginePrefs.EnginePrefsKey, JsonUtility.ToJson(new EnginePrefs { recordMode = false, playbackPath = stream }));
            Open();
            var played = PlayLevel3(saveStream: false);

            Assert.True(Engine.isPlayback);
            Assert.Equal(GameResult.OutOfMoves.ToString(), recorded[recorded.Count - 1]);
            Assert.Equal(7, recorded.Count);
            Assert.Equal(recorded, played);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }
    }
}
