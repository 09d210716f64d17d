/*
 * Finds out when a settled board has no possible move and reshuffles it with an animation.
 * Swappable item views gather at the board center, the grid is reshuffled through events, and the
 * views fly back out to the entities' positions. If there is still no move after that, the level
 * is lost. ReshuffleIfNeccessary is meant to be polled. checkedForExistingMoves limits it to one
 * search per settled period, and inProgress blocks new checks until the one-second sequence ends.
 */
using DG.Tweening;

namespace PuzzleCore
{
    public class ReshuffleSystem : Controller
    {
        [Inject] private Pool pool;
        [Inject] private Grid grid;
        [Inject] private FindMatches findMatches;
        [Inject] private DelayedActionSystem delayedAction;
        [Inject] private Round round;
        [Inject] private ViewFactory viewFactory;
        [Inject] private FindMoves findMoves;
        [Inject] private FindSupergemMoves findSupergemMoves;
        [Inject] private Configuration configuration;
        [Inject] private Events events;
        [Inject] private RemoveEntitySystem removeEntitySystem;
        [Inject] private FlyToTargetController flyToTargetController;
        [Inject] private Core core;

        private const float hintDelay = 6f;
        private const float duration = 0.5f;

        /// <summary>
        /// True from the start of DoReshuffleWithAnimation until its second delayed action runs.
        /// </summary>
        public bool inProgress;

        private bool checkedForExistingMoves = false;

        public bool enabled = true;
        
        public void ReshuffleIfNeccessary()
        {
            if (inProgress || !enabled || !round.playing || !core.EntitiesSettled)
            {
                // Any blocked or unsettled call re-arms the check, so the next settled board is
                // searched again.
                checkedForExistingMoves = false;
                return;
            }
            
            if (!checkedForExistingMoves)
            {
                checkedForExistingMoves = true;
                // Configuration decides whether supergem moves count for this check.
                if (ShouldReshuffle(configuration.core.checkSupergemMovesWhenRequestingReshuffle))
                {
                    DoReshuffleWithAnimation();
                }
            }
        }

        public bool ShouldReshuffle(bool checkSupergemMoves)
        {
            int existingMoves = 0;
            // Moves are summed over every spawning set of the current level.
            var spawningSetMovesList = findMoves.Find(grid.items, round.currentLevel.spawningSets);
            foreach (var spawningSetMoves in spawningSetMovesList)
            {
                existingMoves += spawningSetMoves.existingMoves.Count;
            }

            // The supergem search runs only when no regular move was found.
            if (existingMoves == 0 && checkSupergemMoves)
            {
                existingMoves += findSupergemMoves.Find(grid.items).Count;
            }

            return existingMoves == 0;
        }

        public void DoReshuffleWithAnimation()
        {
            inProgress = true;

            // Views gather at the middle of the level's size before the reshuffle.
            IntVector2 center = round.currentLevel.size / 2;
            var items = grid.items;
            var itemsWidth = items.GetLength(0);
            var itemsHeight = items.GetLength(1);
            for (int i = 0; i < itemsWidth; i++)
            {
                for (int j = 0; j < itemsHeight; j++)
                {
                    var e = items[i, j];
                    if (e != null && e.swappable)
                    {
                        // An entity that may not be reshuffled still joins the animation if
                        // includeViewInAnimationIfNotAllowed is set.
                        var animateView = e.reshuffle.allowed ||
                                          e.reshuffle.includeViewInAnimationIfNotAllowed;
                        if (animateView && e.view != null)
                        {
                            e.view.MoveView(e.position, center, duration);
                        }
                    }
                }
            }

            delayedAction.After(duration, () =>
            {
                // The reshuffle happens at the midpoint, while the views are gathered at the
                // center.
                events.Reshuffle(grid.items);
                round.tracking.reshuffles++;
                // grid.items and each entity's position are read again after the event, so the
                // views fly out to where the entities now are.
                var reshuffledItems = grid.items;
                var reshuffledWidth = reshuffledItems.GetLength(0);
                var reshuffledHeight = reshuffledItems.GetLength(1);
                for (int i = 0; i < reshuffledWidth; i++)
                {
                    for (int j = 0; j < reshuffledHeight; j++)
                    {
                        var e = reshuffledItems[i, j];
                        if (e != null && e.swappable)
                        {
                            var animateView = e.reshuffle.allowed ||
                                              e.reshuffle.includeViewInAnimationIfNotAllowed;
                            if (animateView && e.view != null)
                            {
                                e.view.MoveView(center, e.position, duration);
                            }
                        }
                    }
                }

                // After the outward move finishes, a second duration later, new checks are allowed
                // again and the board is tested once more.
                delayedAction.After(duration, () =>
                {
                    inProgress = false;

                    LoseGameIfStillNoMovePossible();
                });
            });
        }

        void LoseGameIfStillNoMovePossible()
        {
            // The final check always counts supergem moves, whatever the configuration says.
            if (ShouldReshuffle(true))
            {
                round.playing = false;
                events.LevelLost();
            }
        }

        void Lose()
        {
            round.playing = false;
            events.LevelLost();
        }

        /// <summary>
        /// Clears both flags, so the next polled call starts a fresh search.
        /// </summary>
        public void Reset()
        {
            inProgress = false;
            checkedForExistingMoves = false;
        }
    }
}
