/*
 * Turns the moves left at the end of a round into super gems and detonates them. After the board
 * settles and the view starts, the coroutine loops in turns: it converts random reachable gems
 * into super gems, one per spent move, then hits every super gem and waits for the board to settle
 * again. ComputeMovesPerTurn sets each turn's quota, and a screen tap shortens the schedule and
 * speeds up waits. Smart assignment is forced to prevent matches during the loop and restored
 * afterwards, and subclasses hook in through the virtual methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alsanor.Coroutines;

namespace PuzzleCore
{
	public class LastHurrah : Feature
	{
		[Inject]
		protected Events events;
		[Inject]
		protected Round round;
		[Inject]
		protected Grid grid;
		[Inject]
		protected Pool pool;
		[Inject]
		protected ViewFactory viewFactory;
		[Inject]
		protected HitEntity hitEntity;
		[Inject]
		protected MoveSystem moveSystem;
		[Inject]
		protected RemoveEntitySystem removeEntitySystem;
		[Inject]
		protected Configuration configuration;
		[Inject]
		protected LastHurrahView view;
		[Inject]
		protected ObjectiveSystem objectiveSystem;
		[Inject]
		protected SmartAssignment smartAssignment;
		[Inject]
		Core core;

		protected LastHurrahConfig config
		{
			get	{ return configuration.core.lastHurrah;	}
		}

		protected bool tapped;

		public float spawningSpeedFactor
		{
			// This is the divisor for the waits between spawns and between hits, and it stays 1
			// until the screen is tapped.
			get { return tapped ? config.speedUpSpwaningWhenTapped : 1; }
		}

		/// <summary>
		/// This is true only while the turn loop runs, which is the window in which OnHit forwards
		/// super-gem hits.
		/// </summary>
		bool running;
		Sound lastHurrahFlashWin = new Sound("Audio/lastHurrahWinFlash", ".wav");
		Sound lastHurrahSpawn = new Sound("Audio/lastHurrahSpawn", ".wav");
		List<Entity> items = new List<Entity>();

		public virtual IEnumerator OnLastHurrah()
		{
			yield return EngineCoroutines.StartCoroutine(OnLastHurrahEngine());
		}

		public virtual IEnumerator OnLastHurrahEngine()
		{
			if(view == null)
			{
				yield break;
			}

			while (!core.EntitiesSettled)
			{
				yield return null;
			}

			StartedLastHurrah();
			lastHurrahFlashWin.Play();
			yield return null;

			view.onScreenTapped = HandleTapped;
			yield return view.Init(this);
			running = true;

			// This is a deferred query that is re-evaluated on each Any or ToArray, so it also
			// sees super gems created in earlier turns.
			var superGemsEnumerable = grid.items.Flatten().Where(i => i != null && i.isSuperGem); 
			int runs = 0;
			int[] movesPerTurn = ComputeMovesPerTurn(config.maxTurns, round.movesLeft, config.firstTurnAmount);
			var alwaysPreventMatchesBefore = smartAssignment.alwaysPreventMatches;
			smartAssignment.alwaysPreventMatches = true;
			// The loop continues while moves remain, or while super gems are still on the board,
			// capped at absoluteMaxTurns turns.
			while (round.movesLeft > 0 || 
				(superGemsEnumerable.Any() && runs < config.absoluteMaxTurns))
			{
				items.Clear();
				items.AddRange(grid.items.Flatten().Where(i => i != null && i.type == "Gem" && hitEntity.CanHitReach(i)));
				if (items.Count == 0 && !superGemsEnumerable.Any())
				{
					break;
				}
				// After a tap, the schedule is recomputed from the moves left over fewer turns,
				// and the new schedule has no special first turn.
				if(tapped && runs < movesPerTurn.Length && config.firstTurnAmount == movesPerTurn[0])
				{
					var maxTurns = Mathf.CeilToInt((config.maxTurns - runs) / config.createFactorWhenTapped);
					movesPerTurn = ComputeMovesPerTurn(maxTurns, round.movesLeft);
				}

				// runs is incremented here, so later checks compare against the number of turns
				// already started.
				var movesToSuperGems = movesPerTurn.ElementAtOrLast(runs++);
				IEnumerator superGemSpawnAnimation = null;
				// Each iteration spends one move on a random gem that is removed from the
				// candidate list, so no gem is picked twice in one turn. The loop stops when the
				// quota, the moves or the candidates run out.
				for (var i = 0; round.movesLeft > 0 && (movesToSuperGems > 0 && items.Count > 0); i++)
				{
					var itemIndex = ViewRandom.Range(0, items.Count);
					var item = items[itemIndex];
					items.RemoveAt(itemIndex);
					movesToSuperGems--;
					round.movesMade++;
					round.ShowMoves();

					if (!item.willBeDestroyed && item.HasView())
					{
						// A gem with a view is replaced after its spawn animation without blocking
						// the loop. Only the last animation started is awaited after the loop.
						superGemSpawnAnimation = EngineCoroutines.StartCoroutine(view.AnimateSupergemSpawn(item.view.transform.position, config.spawnFxTimePerUnit).ContinueWith(() => DestroyItemAndCreateSupergem(item)));
					}
					else
					{
						yield return DestroyItemAndCreateSupergem(item);
					}
					yield return new WaitForSeconds(config.waitBetweenSupergemSpawns / spawningSpeedFactor);
				}

				// Quota left unused because candidates ran out carries over to the next turn. For
				// example, 5 planned moves with 3 gems available adds 2 to the next quota.
				if(movesToSuperGems > 0 && movesPerTurn.Length > runs)
				{
					movesPerTurn[runs] += movesToSuperGems;
				}

				yield return superGemSpawnAnimation;
				// The snapshot fixes which super gems are hit this turn.
				var superGems = superGemsEnumerable.ToArray();
				events.LastHurrahRound(superGems);
				for (var i = 0; i < superGems.Length; i++)
				{
					if (!superGems[i].willBeDestroyed)
					{
						superGems[i].hitable = true;
						hitEntity.Hit(superGems[i], 1);
						yield return new WaitForSeconds(config.waitBetweenSupergemHits / spawningSpeedFactor);
					}
				}

				while (!core.EntitiesSettled)
				{
					yield return null;
				}
			}

			running = false;
			smartAssignment.alwaysPreventMatches = alwaysPreventMatchesBefore;
			yield return WaitForSupergemHitsResolved();
			yield return view.Finish();
			view.onScreenTapped -= HandleTapped;

			moveSystem.ResetSpeedup();
		}

		/// <summary>
		/// This splits movesLeft across maxTurns, with an optional smaller first turn. For example,
		/// (3, 10, 2) gives amountPerTurn = max(2, 3) = 3, and the turns take 2 and then 3, leaving
		/// 5. The third turn takes 3, leaving 2, which is folded in to give [2, 3, 5].
		/// </summary>
		public static int[] ComputeMovesPerTurn(int maxTurns, int movesLeft, int firstTurnAmount = -1)
		{
			var movesPerTurn = new int[maxTurns];
			var amountPerTurn = Mathf.Max(firstTurnAmount, movesLeft / maxTurns);
			for (var turn = 0; turn < maxTurns && movesLeft > 0; turn++)
			{
				var takenMoves = amountPerTurn;
				if(turn == 0 && firstTurnAmount > -1)
				{
					takenMoves = Mathf.Min(firstTurnAmount, amountPerTurn);
				}
				movesLeft -= takenMoves;

				// A remainder smaller than this turn's share is merged into this turn instead of
				// forming a short turn after it.
				if(movesLeft > 0 && movesLeft < takenMoves)
				{
					takenMoves += movesLeft;
					movesLeft = 0;
				}

				movesPerTurn[turn] = takenMoves;
			}
			// Moves not consumed by the loop go to the final turn. For example, (3, 2) gives
			// amountPerTurn 0 and the result [0, 0, 2].
			movesPerTurn[maxTurns - 1] += movesLeft;
			return movesPerTurn;
		}

		public void OnHit(Entity e, HitContext context)
		{
			if (running && e.isSuperGem)
			{
				HitSuperGem(e);
			}
		}

		protected virtual void StartedLastHurrah(){}
		protected virtual void HitSuperGem(Entity entity){}

		protected virtual IEnumerator WaitForSupergemHitsResolved()
		{
			yield break;
		}

		protected virtual IEnumerator DestroyItemAndCreateSupergem(Entity item)
		{
			item.DestroyViewIfExisting();
			pool.DestroyEntity(item);
			lastHurrahSpawn.Play();
			// The super gem is created from the destroyed gem and then added to the pool.
			var supergem = events.CreateLastHurrahSupergem(item);
			pool.Add(supergem);
			yield return null;
		}

		void HandleTapped()
		{
			tapped = true;
			// The tap flag also divides the wait times through spawningSpeedFactor and enables the
			// schedule recomputation in the turn loop.
			moveSystem.SpeedUp(config.speedUpTricklingWhenTapped);
		}
	}
}
