/*
 * Tries to start a round that costs a life. It first settles any life still at risk as a loss. If
 * lives remain, it marks a new life at risk and sets WasSuccessful. With no lives it shows the
 * lives shop and waits for it. WasSuccessful stays false when the shop was needed, even after a
 * refill, and DidGetMoreLives reports whether a refill happened.
 */
using System.Collections;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class TrySpendingLifeCommand : BaseAsyncCommand
    {
        [Inject]
        protected UserDataModel _userDataModel;

        public bool WasSuccessful { get; private set; }
        public bool DidGetMoreLives { get; private set; }

        public Coroutine ExecuteAsync(AnimatedModalSceneRoot rootToHideIfDidntGetLives = null)
        {
            return StartCoroutine(Run(rootToHideIfDidntGetLives));
        }

        private IEnumerator Run(AnimatedModalSceneRoot rootToHideIfDidntGetLives)
        {
            // didWin false and isOutsideGameplay false make a pending at-risk life count as lost
            // at the current time, before the amount is checked.
            _commandFactory.Get<ResolveLifeAtRiskCommand>().Execute(false, false);

            Lives lives = _userDataModel.progress.lives;

            if (lives.amount > 0)
            {
                _commandFactory.Get<MarkLifeAtRiskCommand>().Execute(System.DateTime.UtcNow);
                WasSuccessful = true;
            }
            else
            {
                var showLivesShop = _commandFactory.Get<ShowModalDialogCommand<LivesShopRoot, LivesShopRoot.Result>>();
                yield return showLivesShop.ExecuteAsync(null, root => {
                    // Closing the shop without buying dismisses the given root when it resumes.
                    // After a refill that root stays open.
                    if (showLivesShop.UserAction == LivesShopRoot.Result.Close &&
                        rootToHideIfDidntGetLives != null)
                    {
                        rootToHideIfDidntGetLives.DismissOnResume();
                    }
                    return null;
                });

                if (showLivesShop.UserAction == LivesShopRoot.Result.Refill)
                {
                    DidGetMoreLives = true;
                }

                WasSuccessful = false;
            }
        }
    }
}
