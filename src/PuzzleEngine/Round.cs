/*
 * Holds the changing state of one round: moves, turn and cascade counters, objective progress,
 * boosters, the current level and tracking data. SetupRound must run after currentLevel is set,
 * because it reads the level's objectives, and before StartRound, which marks the round active and
 * playing and records the start time. EndRound clears only active and leaves playing unchanged,
 * then stops engine coroutines.
 */
using System.Collections.Generic;

namespace PuzzleCore
{
    public class Round : Model
    {
        public List<Objective> objectiveProgress = new List<Objective>();
        public int currentTutorialStep;
        public int movesMade;
        /// <summary>
        /// A copy of movesLeft taken only in ShowMoves, so it lags behind movesMade until ShowMoves
        /// runs.
        /// </summary>
        public int movesDisplay { get; private set; }
        public int movesLeft { get { return availableMoves - movesMade; } }
        public List<Booster> boosters = new List<Booster>();
        public int turn;
        public Level currentLevel;
        public bool playing;
        public bool active; 
        public int availableMoves;
        public int cascade;
        public double startTime;
        public TrackingData tracking;

        public bool IsLevelConfigLoaded()
        {
            return currentLevel != null;
        }

        public void SetupRound(int availableMoves)
        {
            this.availableMoves = availableMoves;
            this.movesMade = 0;
            turn = 0;
            cascade = 0;
            active = false;
            playing = false;
            
            tracking = new TrackingData();

            // reset goals
            objectiveProgress.Clear();
            if (currentLevel.objectives != null)
            {
                foreach (var objective in currentLevel.objectives)
                {
                    objectiveProgress.Add(new Objective(objective));
                }
            }

            boosters.Clear();
        }

        public void ShowMoves()
        {
            movesDisplay = movesLeft;
        }

        public void StartRound()
        {
            this.active = true;
            this.playing = true;
            startTime = Engine.epochTime;
        }

        public void EndRound()
        {
            this.active = false;
            Log.Dispose();
            EngineCoroutines.StopAll();
        }
    }

}
