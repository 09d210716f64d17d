/*
 * Bridges puzzle-core flow callbacks to public signals and injected gameplay objects. InitLevel
 * sets the level label and returns the level initializer's enumerator. StartLevel starts the core
 * and shows the move count. EndLevel ends the round and raises LevelEnded. The On handlers leave a
 * breadcrumb, play a win or out-of-moves sound where one fits, and dispatch the matching signal
 * for listeners. OnBuyExtraMoves changes the round directly instead of signalling. Every
 * bool-returning handler returns true.
 */
using alsanor.spiritbubbles;
using Alsanor.Coroutines;
using Alsanor.Signals;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayPuzzleCoreFlow : PuzzleCore.Feature
    {
        [PuzzleCore.Inject]
        protected PuzzleCore.Sounds sounds;

        [PuzzleCore.Inject]
        protected PuzzleCore.Round round;

        [PuzzleCore.Inject]
        protected PuzzleCore.InitLevel initLevel;

        [PuzzleCore.Inject]
        protected PuzzleCore.User user;

        [PuzzleCore.Inject]
        protected LevelLabelView levelLabelView;

        [PuzzleCore.Inject]
        protected PuzzleCore.Core core;

        [PuzzleCore.Inject]
        protected PuzzleCore.Events events;

        /// <summary>
        /// Signals are public fields created once per instance. The sound hooks and the last-hurrah
        /// feature dispatch unmuteAllSounds and muteSound through them.
        /// </summary>
        public Signal moveMade = new Signal();

        public Signal levelOutOfMoves = new Signal();

        public Signal levelLost = new Signal();

        public Signal levelWon = new Signal();

        public Signal<PuzzleCore.Booster> buyBooster = new Signal<PuzzleCore.Booster>();

        public Signal unmuteAllSounds = new Signal();

        /// <summary>
        /// Carries a sound name and a count, as in the last-hurrah dispatch of ("activateBombGem",
        /// 3).
        /// </summary>
        public Signal<string, int> muteSound = new Signal<string, int>();

        public Signal<PuzzleCore.Booster> boosterUsed = new Signal<PuzzleCore.Booster>();

        public System.Collections.IEnumerator InitLevel(PuzzleCore.Level level)
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - InitLevel");
            // The number comes from user state, not from the level argument. A newline puts
            // "Level" above the number.
            levelLabelView.text = string.Format("Level\n{0}", user.state.currentLevelNumber);
            // The caller must run the returned enumerator for initialization to proceed.
            return initLevel.Initialize(level, -1, false);
        }

        public void StartLevel()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - StartLevel");
            // The core level starts before the move counter is shown.
            core.StartLevel();
            round.ShowMoves();
        }

        public void OnStartLevel()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - OnStartLevel");
        }

        public void OnMoveMade()
        {
            moveMade.Dispatch();
        }

        public bool OnOutOfMoves()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - OnOutOfMoves");
            sounds.outOfMoves.Play();
            levelOutOfMoves.Dispatch();
            return true;
        }

        public bool OnLevelLost()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - OnLevelLost");
            levelLost.Dispatch();
            return true;
        }

        public bool OnLevelWon()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - OnLevelWon");
            sounds.win.Play();
            levelWon.Dispatch();
            return true;
        }

        public void OnBuyExtraMoves()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - OnBuyExtraMoves");
            // Each purchase adds five moves, so 0 left becomes 5. Setting playing back to true
            // resumes the round.
            round.availableMoves += 5;
            round.ShowMoves();
            round.playing = true;
        }

        public bool OnBuyBooster(PuzzleCore.Booster booster)
        {
            SBDebug.AddBreadcrumb(string.Format("PuzzleCore flow - OnBuyBooster, {0} {1}", booster.amount, booster.type));
            buyBooster.Dispatch(booster);
            return true;
        }

        public void OnBoosterUsed(PuzzleCore.Booster booster)
        {
            boosterUsed.Dispatch(booster);
        }

        public void EndLevel()
        {
            SBDebug.AddBreadcrumb("PuzzleCore flow - EndLevel");
            // The round ends before the LevelEnded event is raised.
            round.EndRound();
            events.LevelEnded();
        }
    }
}
