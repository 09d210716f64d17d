/*
 * Decides whether board entities count toward level objectives, flies collected pieces from the
 * board to their objective icons, and ends the round as won or out of moves. Each objective's
 * progress is raised twice: currentAmount at once, so game logic sees it, and currentAmountVisual
 * by a delayed action once the flight lands. The win check reads the visual side, so a win follows
 * the last landing. Flights run in canvas world space, so positions pass from the board camera
 * through screen space into the canvas. CheckWinAndLoseCondition is meant to be polled and keeps
 * its out-of-moves deadline in timeToCheckLoseCondition between calls.
 */
using UnityEngine;
using DG.Tweening;

namespace PuzzleCore
{
    public class ObjectiveSystem : Controller
    {
        [Inject] private Pool pool;
        [Inject] private Round round;
        [Inject] private User user;
        [Inject] private Sounds sounds;
        [Inject] private Events events;
        [Inject] private DelayedActionSystem delayedAction;
        [Inject] private MoveSystem moveSystem;
        [Inject] private RemoveEntitySystem removeEntitySystem;
        [Inject] private ArrivingSystem arrivingSystem;
        [Inject] private Configuration configuration;
        [Inject] private BoardView boardView;
        [Inject] private IObjectiveListView objectiveListView;
        [Inject] private FlyToTargetController flyToTargetController;
        [Inject] private LevelEditor levelEditor;
        [Inject] private CanvasView canvasView;
        [Inject] private Core core;

        /// <summary>
        /// Zero means no deadline is pending; otherwise it holds the engine time after which an
        /// out-of-moves loss may be declared.
        /// </summary>
        private float timeToCheckLoseCondition;

        /// <summary>
        /// Loaded lazily; while asset is still null, sprite flights are skipped and only the
        /// amounts change.
        /// </summary>
        private readonly AssetProxy<FlyUpView> flyUpView = AssetLoader.LoadLater<FlyUpView>("FX/FlyUp", ".prefab");

        public bool IsEntityFulfillingAnyObjective(Entity e)
        {
            // Self-managed objectives are asked first, so they can match even when no listed
            // objective does.
            if (events.IsEntityFulfillingSelfManagedObjective(e))
            {
                return true;
            }

            foreach (var objective in round.objectiveProgress)
            {
                if (IsEntityFulfillingObjective(e, objective))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsEntityFulfillingObjective(Entity e, Objective objective, bool isExtra = false,
            bool checkAmount = true)
        {
            // Entities with the Destroy condition count only once their hitpoints reach zero;
            // DontDestroy entities count as they are.
            var canBecomeObjective = e.completeObjectiveCondition == CompleteObjectiveCondition.DontDestroy ||
                                     (e.completeObjectiveCondition == CompleteObjectiveCondition.Destroy &&
                                      e.hitpoints == 0);

            // With checkAmount false, the remaining-amount test is skipped, so an objective
            // already at zero can still match.
            if (!canBecomeObjective || (checkAmount && objective.NeededAmountActual <= 0))
            {
                return false;
            }

            // The entity's objectiveType override wins; without one its own type is used.
            var entityObjectiveType = e.objectiveType ?? e.type;
            var objectiveType = objective.type;

            // For example, a Red entity of type Gem matches a Gem objective whose color is Red,
            // Any or None, but not one whose color is Blue.
            bool normalObjective = objectiveType == entityObjectiveType &&
                                   (objective.color == e.color || objective.color == EntityColor.Any ||
                                    objective.color == EntityColor.None);
            // A super gem also counts for a Gem objective of its own color, unless the call is for
            // an extra objective.
            bool superGemObjective = e.isSuperGem && objectiveType == "Gem" &&
                                     objective.color == e.color && !isExtra;
            if (normalObjective || superGemObjective)
            {
                return true;
            }
            else if (e.isSuperGem)
            {
                // Any other super gem can still satisfy the two super-gem objective types,
                // whatever its color.
                return objectiveType == "SuperGemObjective" || objectiveType == "SuperGemBlast";
            }

            return false;
        }

        public void CheckWinAndLoseCondition()
        {
            if (!round.playing)
            {
                return;
            }

            var entitiesSettled = core.EntitiesSettled;
            if (entitiesSettled)
            {
                // The deadline is set only on the first settled call and kept after that, so the
                // delay runs from when the board first settled. With a delay of 1 and settling at
                // time 10, the loss can come after time 11.
                if (timeToCheckLoseCondition == 0f)
                {
                    timeToCheckLoseCondition = Engine.time + configuration.core.checkObjectiveLostDelay;
                }
            }
            else
            {
                // Any unsettled frame cancels the pending deadline, so the board must stay settled
                // for the whole delay.
                timeToCheckLoseCondition = 0f;
            }

            // An empty objective list never wins. The win is checked on every playing call without
            // waiting for the board to settle.
            var matchObjectives = round.objectiveProgress.Count > 0 && AllObjectivesCompleted();
            if (matchObjectives)
            {
                WinLevel();
            }
            else if (timeToCheckLoseCondition > 0f && Engine.time > timeToCheckLoseCondition &&
                     round.availableMoves > 0 &&
                     round.movesMade >= round.availableMoves && !levelEditor.runningInEditorScene)
            {
                OutOfMoves();
            }
        }

        public Vector3 GetBoardCameraPositionOfObjectiveView(Objective objective)
        {
            // The view's canvas position goes to screen space through the canvas camera, then back
            // into world space through the board camera.
            var canvasPosition = objectiveListView.GetPositionOfObjectiveView(objective);
            var uiPosition = RectTransformUtility.WorldToScreenPoint(canvasView.canvas.worldCamera, canvasPosition);
            return boardView.boardCamera.ScreenToWorldPoint(uiPosition);
        }

        public void FlySpriteToObjectiveViewAndUpdateAmount(IntVector2 pos, Sprite sprite, Objective objective,
            int amount = 1)
        {
            // When nothing flies, this 0.75 second value is the delay before the visual count
            // catches up.
            float flightDuration = 1.5f - 0.75f;

            if (flyUpView.asset != null && sprite != null)
            {
                var flyUp = Obj.Create(flyUpView.asset, boardView.gameObject);
                flyUp.SetSprite(sprite);

                flightDuration = FlyObjective(flyUp.gameObject, pos, objective);
            }

            // The logical count rises now; the visual count rises only when the flight ends.
            objective.currentAmount += amount;
            delayedAction.After(flightDuration, () => objective.currentAmountVisual += amount);
        }

        public void FlyGameObjectToObjectiveViewAndUpdateAmount(IntVector2 pos, GameObject gameObject,
            Objective objective,
            int amount = 1)
        {
            float flightDuration = 1.5f - 0.75f;

            // A null object skips the animation, but both amounts are still updated.
            if (gameObject != null)
            {
                flightDuration = FlyObjective(gameObject, pos, objective);
            }

            objective.currentAmount += amount;
            delayedAction.After(flightDuration, () => objective.currentAmountVisual += amount);
        }

        public float FlyObjective(GameObject go, Vector3 from, Objective objective, float duration = -1f)
        {
            // The pooled list is kept alive until the tween's completion callback fades the
            // sprites, and is released there.
            var renderers = ListPool<Renderer>.Create();
            go.GetComponentsInChildren(renderers);
            foreach (var renderer in renderers)
            {
                SortingLayerConstants.MoveToFlyingLayer(renderer);
            }

            go.SetLayerRecursively(LayerMask.NameToLayer("UIParticles"));
            // from arrives as a board world position and is moved into canvas world space, the
            // space the target is also expressed in.
            from = canvasView.canvas.WorldToCanvasWorldSpace(from,
                boardView.boardCamera);
            go.transform.position = from;

            // The value -1 asks for a distance-based duration. For example, a distance of 10 gives
            // 0.5 + 10 × 0.08 = 1.3 seconds.
            if (duration == -1f)
            {
                duration = 0.5f + Vector3.Distance(go.transform.position, GetObjectiveCanvasPosition(objective)) *
                           0.08f;
            }

            Vector3 to = GetObjectiveCanvasPosition(objective);
            // A random bend gives each flight its own curve.
            Vector3 bending = new Vector3(ViewRandom.Range(0.5f, 1.2f), ViewRandom.Range(-1f, 1f));

            FlyHelper.FlyCurved(go, to, bending, duration, Ease.InSine);
            // The scale tween shares the flight's duration, and its completion stands for arrival:
            // the objective icon is animated, sprites fade over 0.15 s and the object is destroyed
            // 0.2 s later.
            go.transform.DOScale(Vector3.one * 0.5f, duration).SetEase(Ease.InQuad).OnComplete(() =>
            {
                objectiveListView.AnimateMatchingObjective(objective);

                foreach (var renderer in renderers)
                {
                    var spriteRenderer = renderer as SpriteRenderer;

                    if (spriteRenderer != null)
                    {
                        spriteRenderer.DOFade(0f, 0.15f);
                    }
                }

                ListPool<Renderer>.Release(renderers);
                Obj.Destroy(go, 0.2f);
            });

            // Returned so callers can delay the visual count until arrival.
            return duration;
        }

        /// <summary>
        /// Gives the objective icon in the same canvas world space in which FlyObjective places the
        /// flying object.
        /// </summary>
        private Vector3 GetObjectiveCanvasPosition(Objective objective)
        {
            var objectivePosition = GetBoardCameraPositionOfObjectiveView(objective);
            return canvasView.canvas.WorldToCanvasWorldSpace(objectivePosition, boardView.boardCamera);
        }

        /// <summary>
        /// Only animates and leaves the counts alone. Every matching listed objective is animated,
        /// and self-managed objectives are not consulted.
        /// </summary>
        public void AnimateFulfillingObjective(Entity e)
        {
            foreach (var objective in round.objectiveProgress)
            {
                if (IsEntityFulfillingObjective(e, objective))
                {
                    objectiveListView.AnimateMatchingObjective(objective);
                }
            }
        }

        private bool AllObjectivesCompleted()
        {
            for (int i = 0; i < round.objectiveProgress.Count; i++)
            {
                // Visual amounts are used, so the level is not won while pieces are still in
                // flight.
                if (round.objectiveProgress[i].NeededAmountVisual > 0)
                {
                    return false;
                }
            }

            return true;
        }

        public void WinLevel()
        {
            // Clearing playing makes later CheckWinAndLoseCondition calls return at once.
            round.playing = false;
            user.state.gameResult = GameResult.Won;
            events.LevelWon();
        }

        public void OutOfMoves()
        {
            round.playing = false;
            user.state.gameResult = GameResult.OutOfMoves;
            events.OutOfMoves();
        }
    }
}
