/*
 * Plays a hint animation on a piece the player could move after the board has been idle for a
 * while. OnEntitiesSettled starts a timer using the level's hintsDelay. Update polls that timer,
 * but only between OnStartLevel and a win or loss. When it fires, ShowHint picks a move and plays
 * a direction-specific animation on the piece to swipe, then restarts the timer using
 * hintsInterval. A move, a win or a loss cancels the timer and stops any hint animation still
 * running on the remembered entity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore {
	public class Hints : Feature, IUpdatable {
		[Inject]
		private Round round;
		[Inject]
		private DelayedActionSystem delayedActionSystem;
		[Inject]
		private FindMoves findMoves;
		[Inject]
		private Grid grid;
		[Inject]
		private FindMatches findMatches;
		[Inject]
		private Events events;
		[Inject]
		private LevelEditor levelEditor;
		[Inject]
		private LevelEditorLevels levelEditorLevels;
		[Inject]
		private FindSupergemMoves findSupergemMoves;
		[Inject]
		private Configuration configuration;

		private bool enabled = false;
		/// <summary>
		/// PositiveInfinity means no hint is pending, because Update's `Engine.time &gt;
		/// showHintTime` test can never pass until a real time is assigned.
		/// </summary>
		private float showHintTime = float.PositiveInfinity;
		/// <summary>
		/// Entity whose hint animation may still be playing, kept so Stop can cancel it.
		/// </summary>
		private Entity currentlyAnimatedEntity = null;


		public void OnEntitiesSettled() {
			// For example, settling at time 10 with hintsDelay 5 schedules a hint for time 15. The
			// remembered entity is forgotten here, but its animation is not stopped.
			showHintTime = Engine.time + round.currentLevel.hintsDelay;
			currentlyAnimatedEntity = null;
		}

		public void OnMoveMade() {
			Stop();
		}


		public void OnStartLevel() {
			enabled = true;
		}


		public bool OnLevelWon() {
			enabled = false;
			Stop();
			return false;
		}

		public bool OnLevelLost() {
			enabled = false;
			Stop();
			return false;
		}


		private void Stop() {
			showHintTime = float.PositiveInfinity;
			if (currentlyAnimatedEntity != null) {
				if (currentlyAnimatedEntity.HasView()) {
					// Stop currently playing hint animation
					string currentAnimation = currentlyAnimatedEntity.view.CurrentAnimation;
					// The view may be playing some other animation by now, so only an animation
					// whose name starts with the hint prefix is stopped.
					if (currentAnimation != null && currentAnimation.StartsWith(Animations.Hint)) {
						currentlyAnimatedEntity.view.StopAnimation(currentAnimation);
					}
				}
				currentlyAnimatedEntity = null;
			}
		}

		public void Update() {
			if (enabled && Engine.time > showHintTime) {
				ShowHint();
			}
		}


		public struct Hint {
			public IntVector2 @from;
			public IntVector2 to;
		}

		public Hint? FindBestHint() {
			bool favourSupergemHints = configuration.core.hintsConfig.favourSuperGemHintsOverNormalHints;
			// The configuration flag decides which search runs first; the other search is only a
			// fallback when the first finds nothing.
			Hint? bestHint = favourSupergemHints ? GetSuperGemComboHint() : GetNormalMoveHint();

			if (bestHint.HasValue) {
				return bestHint;
			}
			return favourSupergemHints ? GetNormalMoveHint() : GetSuperGemComboHint();
		}

		private Hint? GetSuperGemComboHint() {
			List<FindSupergemMoves.Move> supergemMoves = findSupergemMoves.Find(grid.items);
			if (supergemMoves.Count > 0) {
				FindSupergemMoves.Move move = supergemMoves.Random();
				return new Hint { from = move.position, to = move.position + move.direction };
			}
			return null;
		}

		private Hint? GetNormalMoveHint() {
			Entity[,] items = grid.items;
			// Starting at -1 means the first match found always becomes the best. Because the test
			// is a strict `>`, the earliest move wins any tie in size.
			int maximalEntitiesInMatch = -1;
			FindMoves.Move? bestMove = null;

			List<FindMoves.SpawningSetMoves> possibleMoves = findMoves.Find(grid.items, round.currentLevel.spawningSets);

			foreach (var spawningSetMove in possibleMoves) {
				foreach (var move in spawningSetMove.existingMoves) {
					FindMoves.Pattern pattern = findMoves.GetPattern(move.patternIndex);
					IntVector2 swipeSourcePosition = move.position + pattern.swipeSource;
					IntVector2 swipeTargetPosition = move.position + pattern.swipeTarget;

					Entity target = items[swipeTargetPosition.x, swipeTargetPosition.y];
					Entity source = items[swipeSourcePosition.x, swipeSourcePosition.y];
					// Trial swap: the two cells are exchanged, a match is looked for at the
					// target, and the cells are swapped back before the result is used, so the
					// shared grid ends unchanged.
					items[swipeSourcePosition.x, swipeSourcePosition.y] = target;
					items[swipeTargetPosition.x, swipeTargetPosition.y] = source;
					Match match = findMatches.FindMatchAtPosition(swipeTargetPosition, items, false, true);
					items[swipeSourcePosition.x, swipeSourcePosition.y] = source;
					items[swipeTargetPosition.x, swipeTargetPosition.y] = target;
					if (match != null) {
						var entitiesInMatch = match.entities.Count;
						if (entitiesInMatch > maximalEntitiesInMatch) {
							maximalEntitiesInMatch = entitiesInMatch;
							bestMove = move;
						}
					}
				}
			}

			if (bestMove.HasValue) {
				FindMoves.Pattern pattern = findMoves.GetPattern(bestMove.Value.patternIndex);
				return new Hint {
					from = bestMove.Value.position + pattern.swipeSource,
					to   = bestMove.Value.position + pattern.swipeTarget
				};
			}
			return null;
		}

		private void ShowHint() {
			Hint? bestHint = FindBestHint();
			// The timer is disarmed first, and PlayHintAnimation re-arms it only if it reached a
			// viewed entity. If no hint is found, none appears again until the next settle.
			showHintTime = float.PositiveInfinity;
			if (bestHint.HasValue) {
				PlayHintAnimation(bestHint.Value);
			}
		}


		private void PlayHintAnimation(Hint hint) {
			if (levelEditor.inEditMode) {
				return;
			}

			Entity entity = grid.GetItem(hint.@from);
			if (entity.HasView()) {
				Vector2 direction = (Vector2) (hint.to - hint.@from);
				// A swipe from (3,4) to (4,4) gives direction (1,0), so the name is the hint
				// prefix followed by "_1,0".
				string animationName = $"{Animations.Hint}_{direction.x},{direction.y}";
				if (!entity.view.HasAnimation(animationName)) {
					Log.Warning($"Missing hint animation on {entity}");
				}
				else {
					entity.view.PlayAnimation(animationName);
				}
				// Repeats are scheduled even when the animation is missing, so the lookup and
				// warning recur every hintsInterval.
				showHintTime = Engine.time + round.currentLevel.hintsInterval;
				currentlyAnimatedEntity = entity;
			}
		}

		public void OnClearPoolableView(IPoolableView poolableView) {
			// Resets the hint pose on views returned to the pool, so a reused view does not come
			// back mid-hint.
			EntityView entityView = poolableView.GameObject.GetComponent<EntityView>();
			if (entityView != null) {
				entityView.PlayAndSampleImmediately("hint_reset");
			}
		}
	}
}
