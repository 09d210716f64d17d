using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PuzzleCore
{
	public class Core : Controller, IUpdatable
	{
		[Inject] protected InitLevel initLevel;
		[Inject] protected MoveSystem moveSystem;
		[Inject] protected ArrivingSystem arrivingSystem;
		[Inject] protected ProcessMatchesSystem processMatchesSystem;
		[Inject] protected ReshuffleSystem reshuffleSystem;
		[Inject] protected DelayedActionSystem delayedActionSystem;
		[Inject] protected RemoveEntitySystem removeEntitySystem;
		[Inject] protected ObjectiveSystem objectiveSystem;
		[Inject] protected Events events;
		[Inject] protected Round round;
		[Inject] protected FlyToTargetController flyToTargetController;
		[Inject] protected PreGameBoostersController preGameBoostersController;

		int entitiesAreSettledSinceFrames = -1;

		public IEnumerator InitLevel(Level level, int moveCount = -1)
		{
			return initLevel.Initialize(level, moveCount, false);
		}

		public void StartLevel()
		{
			entitiesAreSettledSinceFrames = -1;
			round.StartRound();
			events.StartLevel();
			events.EntitiesSettled();
			initLevel.InitUI();
			preGameBoostersController.Start();
		}

		public void Update()
		{
			try
			{
				if(round.active)
				{
					CoreLoop();
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}

		void CoreLoop()
		{
			if(!reshuffleSystem.inProgress)
			{
				events.ProcessInput();
				moveSystem.ProcessMovingEntities();

				events.Trickle(false, false);

				// we first do all our length checks and then remove all neccessary entities in one go below.
				// They will not yet be removed as we now check the entities individually and can better have
				// access to which pattern has created the match (type) and why it was used when we need
				// special behaviour for each entity
				var matches = arrivingSystem.FindMatches();
				processMatchesSystem.ProcessMatches(matches);

				// Detect connected groups of arriving entities for symetric behaviour that spans over multiple entities.
				// If there are connected groups we will add all entities to be settled at once.
				// A symetric part of a match is a group where each entity can touch all other entities directly.
				arrivingSystem.CleanupArrivingEntities();

				// Check for arriving because we can't just add them in ArinvgContoller because we also need to do connection check
				// Connection check is neccessary because group match functionality 
				// might also add e.g. explosives that are generating covers / removing objects
				arrivingSystem.AddNonDestroyedMatchEntities(matches);

				removeEntitySystem.RemoveDestroyedEntities();

				UpdateEntitiesSettled();

				// we start after we process input, moving, touching, arriving and removing entities.
				// this way we can be sure that everything is checked correctly and not 1 frame later.
				objectiveSystem.CheckWinAndLoseCondition();

				reshuffleSystem.ReshuffleIfNeccessary();
			}

			delayedActionSystem.Update();
		}

		public bool EntitiesSettled
		{
			get
			{
				return AreEntitiesSettledNow() && entitiesAreSettledSinceFrames > 0;
			}
		}

		bool AreEntitiesSettledNow()
		{
			return !delayedActionSystem.HasScheduledAction
				&& !flyToTargetController.HasSomethingFlying
				&& !moveSystem.HasMovingEntities
				&& !removeEntitySystem.didOrWillRemoveEntities
				&& !arrivingSystem.HasArrivingEntities;
		}

		void UpdateEntitiesSettled()
		{
			if(AreEntitiesSettledNow())
			{
				entitiesAreSettledSinceFrames++;
			}
			else
			{
				entitiesAreSettledSinceFrames = -1;
			}

			if(entitiesAreSettledSinceFrames == 1)
			{
				events.EntitiesSettled();
			}
		}
	}
}
