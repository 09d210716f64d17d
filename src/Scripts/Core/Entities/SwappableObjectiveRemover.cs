/*
 * Implements a swappable, matchable super gem. When it is destroyed or hit, it launches one or
 * more flying copies of itself. Each copy flies toward an entity that advances an unfinished
 * objective, or else toward a removable blocker or gem, and explodes it on arrival. OnTrigger
 * calls RemoveObjective, which starts a Bezier flight whose FindTarget callback receives the
 * elapsed time. FindTarget builds one pooled Targets list per objective in allTargets, filters
 * them with CanBeTargeted and picks a target. OnTargetFound reserves the target in
 * currentlyTargeted so other flights skip it, and OnFlyToComplete or a lost target releases it.
 */
using UnityEngine;
using JetBrains.Annotations;
using System.Collections.Generic;

namespace PuzzleCore
{
	public static class EntitySwappableObjectiveRemoverExtensions
	{
		public static bool IsSwappableObjectiveRemover(this Entity e)
		{
			// A null entity yields false, so callers can pass grid lookups directly.
			return e != null && e.type == "SwappableObjectiveRemover";
		}

		public static bool IsRemovableBlocker(this Entity e)
		{
			// Blocking by either flag counts, but only if the entity can also be hit.
			return e != null && ( e.blocking || e.hitBlocking ) && e.canBeHit;
		}
	}

	/// <summary>
	/// Feeds RemoveObjective's FlyToBezier call: the arc angle is drawn between minDegrees and
	/// maxDegrees, and its sign is flipped for alternate copies.
	/// </summary>
	[System.Serializable]
	public class ObjectiveRemoverGemAnimationConfig
	{
		public int minDegrees = 30;
		public int maxDegrees = 60;
		public float tangentLengthFactor = 0.7f;
		public float initialDelay = 0.3f;
		public float timePerUnit = 0.28f;
	}

	public class SwappableObjectiveRemover : Feature, IMatchHandler
	{
		public const string SuperGemBlastObjective = "SuperGemBlast";

		#region Dependencies

		[Inject]
		Pool pool;

		[Inject]
		Round round;

		[Inject]
		Grid grid;

		[Inject]
		Explosions explosions;

		[Inject]
		HitEntity hitEntity;

		[Inject]
		ViewFactory viewFactory;

		[Inject]
		Sounds sounds;

		[Inject]
		DelayedActionSystem delayedAction;

		[Inject]
		Events events;

		[Inject]
		ObjectiveSystem objectiveSystem;

		[Inject]
		BoardView boardView;

		[Inject]
		FlyToTargetController flyToTargetController;

		[Inject]
		Configuration configuration;

		[Inject]
		QueueObjective queueObjective;

		#endregion

		readonly AssetProxy<GameObject> flyingSwappableObjectiveRemoverPrefab = AssetLoader.LoadLater("FX/FlyingSwappableObjectiveRemover");

		/// <summary>
		/// Entities already chosen by an in-flight copy. CanBeTargeted rejects them, so concurrent
		/// flights spread over different targets.
		/// </summary>
		readonly List<Entity> currentlyTargeted = new List<Entity>();

		/// <summary>
		/// Candidate entities for one objective. When isOrdered is set, only the first remaining
		/// entry may be picked. validate is handed to FlyToTarget for checks during the flight.
		/// </summary>
		public class Targets
		{
			public bool isOrdered;
			public EntityList list = new EntityList();
			public FlyToTarget.IsTargetStillValid validate;

			public void Set(System.Func<Entity, bool> filter, int amount = -1)
			{
				list.Set(filter, amount);
			}

			public Entity Random( System.Func<Entity, bool> filter = null )
			{
				return filter == null ? list.items.Random() : list.items.Random( filter );
			}

			public int Count
			{
				get { return list.Count; }
			}

			public void Add( Entity item )
			{
				list.items.Add( item );
			}

			public void AddRange( IEnumerable<Entity> items )
			{
				list.items.AddRange( items );
			}

			/// <summary>
			/// Resets the flags as well as the list, because instances are returned to and reused
			/// from Pool&lt;Targets&gt;.
			/// </summary>
			public void Clear()
			{
				list.Clear();
				isOrdered = false;
				validate = null;
			}

			public Entity this[ int i ]
			{
				get { return list.items[ i ]; }
			}

			public void RemoveAt( int i )
			{
				list.items.RemoveAt( i );
			}
		}

		/// <summary>
		/// Scratch state that FindTarget fills and empties within a single call.
		/// </summary>
		List<Targets> allTargets = new List<Targets>();

		ObjectiveRemoverGemAnimationConfig animationConfig
		{
			get { return configuration.core.animations.objectiveRemoverGem; }
		}


		public void OnRegisterAssetProxiesToPreload()
		{
			AssetLoader.RegisterEntityViewAssetProxy("SwappableObjectiveRemover");
		}

		public void HandleMatch(Entity entityToReplace, Match match)
		{
			// The replacement is only queued through replaceBy, and the matched entity stays until
			// the replacement is applied.
			Create(entityToReplace);

			match.showMergeAnimation = true;
			round.tracking.org.created++;
		}

		public void OnInitItem(Entity e)
		{
			// For "#" items the configuration string holds the colour, as written by Create.
			if (e.definition == "#")
			{
				ConfigureEntity(e, (EntityColor)e.ParseConfiguration());
			}
		}

		public void OnLevelEnded()
		{
			currentlyTargeted.Clear();
		}

		public static void ConfigureEntity(Entity e, EntityColor color)
		{
			e.type = "SwappableObjectiveRemover";
			e.layer = Layer.Item;
			e.swappable = true;
			e.trickling = true;
			e.matchable = true;
			e.hitable = true;
			e.triggerBySwapping = true;
			e.triggerByHitting = true;
			e.triggerByDestroying = true;

			e.color = color;
			e.spriteIndex = (int)color;

			// A Random colour is resolved later by smart assignment, as if the item were an "o"
			// definition.
			e.needsSmartAssignment = e.color == EntityColor.Random;
			e.lookupDefinitionForSmartAssignment = "o";
			e.isSuperGem = true;
		}

		public delegate void DoHitTarget(Entity target, Entity org);

		public bool OnTrigger(Entity e, TriggerType type, ref HitContext context)
		{
			if (IsValidTrigger(type) && e.type == "SwappableObjectiveRemover")
			{
				// Extra copies come from event handlers; for example, 2 extras give 3 flights, and
				// only i = 1 gets mirrored degrees, so the arcs alternate sides.
				var amount = events.GetExtraSwappableObjectiveRemoversToSpawn(false) + 1;

				for (var i = 0; i < amount; i++)
				{
					RemoveObjective(e, context, false, null, i % 2 == 1);
					round.tracking.org.triggered++;
				}
				
				return true;
			}

			return false;
		}

		bool IsValidTrigger(TriggerType type)
		{
			return type == TriggerType.Destroyed || type == TriggerType.Hitpoint;
		}


		public void OnEntityViewCreated(Entity e, EntityView view)
		{
			if (e.type == "SwappableObjectiveRemover")
			{
				view.SetIdleAnimation("swappableobjectiveremover_idle");
			}
		}

		public void Create(Entity entity)
		{
			var repl = pool.CreateEntity( false );
			repl.definition = "#";
			// The colour is stored as a string so OnInitItem, reached through events.InitItem, can
			// parse it back in ConfigureEntity.
			repl.configuration = EntityColors.IntToString(entity.color);
			repl.position = repl.move.target = entity.gridPosition;
			
			entity.replaceBy = repl;
			events.InitItem(repl);
		}

		public void RemoveObjective(Entity org, HitContext context, bool hitSubject = false, DoHitTarget doHitTarget = null, bool negativeDegrees = false)
		{
			// The triggering match is cleared, so the later target search excludes no entity for
			// belonging to that match.
			context.match = null;
			context.triggeredBy = org;

			sounds.swappableObjectiveRemover.Play();
			
			GameObject flyingView = null;

			// In headless mode no view is built and the flight runs with a null transform.
			if( !viewFactory.isHeadless )
			{
				flyingView = Obj.CreateGameObject( flyingSwappableObjectiveRemoverPrefab, boardView, org.position );
				var independentView = viewFactory.CreateIndependentView( org );
				// A temporary independent view only supplies the gem's sprite to the flying
				// prefab, then it is destroyed.
				flyingView.GetComponentInChildren<SpriteRenderer>().sprite = independentView.GetComponentInChildren<SpriteRenderer>().sprite;
				Obj.Destroy( independentView );
			}

			EntityViewExtensions.DestroyViewIfExisting(org);

			// For example, with 30 and 60 a roll of 45 becomes -45 when negativeDegrees is set,
			// mirroring the arc.
			var degrees = LogicRandom.Range(animationConfig.minDegrees, animationConfig.maxDegrees);
			if (negativeDegrees)
			{
				degrees = -degrees;
			}

			// FindTarget is supplied as a callback taking the elapsed time. A lost target is
			// released so other flights may choose it again.
			flyToTargetController
				.FlyToBezier(
					( flyTo, time ) => FindTarget( org, context, flyTo, time ),
					flyingView != null ? flyingView.transform : null,
					org.position,
					degrees,
					animationConfig.tangentLengthFactor,
					animationConfig.timePerUnit,
					FlyToTargetController.DefaulTimeoutForFindingTarget,
					animationConfig.initialDelay
				)
				.OnTargetFound(OnTargetFound)
				.OnTargetReached( flyTo => { OnFlyToComplete( flyTo, doHitTarget, org, context ); } )
				.OnTargetLost(ReleaseTarget);

			// OnTrigger passes false here, so triggered items are not hit again.
			if (hitSubject)
			{
				hitEntity.Hit( org, 1 );
			}
		}

		void OnTargetFound( FlyTo flyTo )
		{
			currentlyTargeted.Add( flyTo.target.entity );

			// Look towards target
			if( flyTo.view != null )
			{
				// Mirrors the sprite to face the target. With the view at x = 5 and the target at
				// x = 8, the sign is -1 and scale.x flips; with the target at x = 2 the sign is +1
				// and it is unchanged.
				if( flyTo.view.localPosition.x != flyTo.target.entity.position.x )
				{
					var scale = flyTo.view.localScale;
					scale.x *= System.Math.Sign( flyTo.view.localPosition.x - flyTo.target.entity.position.x );
					flyTo.view.localScale = scale;
				}
			}

			// The target stays highlighted for the remaining flight time.
			var timeLeft = flyTo.timeLeftFlying;
			if( timeLeft > 0f )
			{
				flyTo.target.entity.Highlight( timeLeft );
			}
		}
		
		void OnFlyToComplete( FlyTo flyTo, DoHitTarget doHitTarget, Entity org, HitContext context )
		{
			var target = flyTo.target.entity;
			ReleaseTarget( target );
			
			// The origin moves to the target cell so the swap trigger and the explosion originate
			// there.
			org.position = org.move.target = target.move.target;

			if( doHitTarget != null )
			{
				doHitTarget( target, org );
			}
			else
			{
				var entity = grid.GetHighestEntityIfValid( target.move.target );

				// The triggered flag is set before the event so this entity is not triggered a
				// second time by another arrival.
				if (entity != null && entity.triggerByObjectiveRemover && !entity.triggered) 
				{
					entity.swap.partner = org;

					var newContext = new HitContext
			        {
			                match = new Match
			                {
			                        type = Match.Type.TriggerBySwap,
			                        activeEntity = org
			                },
			                triggeredBy = context.triggeredBy
			        };

					entity.triggered = true;

					events.Trigger( entity, TriggerType.Swap, ref newContext );
				}

				context.triggeredBy = org;

				// The explosion is centred on the target and carries the origin as triggeredBy.
				explosions.Explode( target, false, 1, 0.4f, context );
			}
		}

		FlyToTarget FindTarget( Entity org, HitContext context, FlyTo flyTo, float time )
		{
			var match = context.match;
			var hasAnyOrderedObjectiveToCollect = false;

			// A list is added even for completed objectives; it stays empty and is released in
			// FilterObjectiveTargets.
			foreach( var obj in round.objectiveProgress )
			{
				var targets = Pool<Targets>.Create();
				allTargets.Add( targets );

				if( obj.IsCompleted ) continue;

				hasAnyOrderedObjectiveToCollect = true;

				// Special handlers get the first chance. Otherwise the default targets are
				// entities fulfilling the objective that are not already doomed, and validate
				// later rechecks fulfilment only.
				if( !events.FillTargetsForSpecialObjective( targets, org, obj ) )
				{
					targets.Clear();
					targets.Set( e => objectiveSystem.IsEntityFulfillingObjective( e, obj ) && !e.willBeDestroyed );
					if( targets.Count > 0 )
					{
						targets.validate = e => objectiveSystem.IsEntityFulfillingObjective( e, obj );
					}
				}
			}

			FlyToTarget result = null;

			// Objective targets win. Blockers or gems are used only when no objective is
			// unfinished, or once the elapsed time exceeds initialDelay; before that, null is
			// returned.
			if( FilterObjectiveTargets( match ) )
			{
				result = PickObjectiveTarget();
			}
			else if( !hasAnyOrderedObjectiveToCollect || time > animationConfig.initialDelay )
			{
				var target = FindNonObjectiveTargetEntity( match );

				if( target != null )
				{
					result = new FlyToTarget( target );
				}
			}

			foreach( var targets in allTargets)
			{
				targets.Clear();
				Pool<Targets>.Release( targets );
			}

			allTargets.Clear();

			return result;
		}


		/// <summary>
		/// Walks backwards so RemoveAt keeps the remaining indices valid. Ordered lists are trimmed
		/// only from the front until a targetable head remains, unordered lists are filtered fully,
		/// and emptied lists are released and removed.
		/// </summary>
		bool FilterObjectiveTargets( Match match )
		{
			var hasAny = false;

			for( var i = allTargets.Count - 1; i >= 0; i-- )
			{
				var targets = allTargets[ i ];

				if( targets.isOrdered )
				{
					while( targets.Count > 0 && !CanBeTargeted( targets[ 0 ], match ) )
					{
						targets.RemoveAt( 0 );
					}

					hasAny |= targets.Count > 0;
				}
				else
				{
					for( var j = targets.Count - 1; j >= 0; j-- )
					{
						var target = targets[ j ];
						if( !CanBeTargeted( target, match ) )
						{
							targets.RemoveAt( j );
						}
						else
						{
							hasAny = true;
						}
					}
				}

				if( targets.Count == 0 )
				{
					Pool<Targets>.Release( allTargets[ i ] );
					allTargets.RemoveAt( i );
				}
			}

			return hasAny;
		}

		FlyToTarget PickObjectiveTarget()
		{
			// Each remaining objective list is equally likely, whatever its size. In unordered
			// lists, entities that hitEntity.CanHitReach are preferred, with any entry as a
			// fallback.
			var targets = allTargets.Random();

			if( targets != null )
			{
				Entity target = null;

				if( targets.isOrdered )
				{
					if( targets.Count > 0 )
					{
						target = targets[ 0 ];
					}
				}
				else
				{
					target = targets.Random( hitEntity.CanHitReach ) ?? targets.Random();
				}

				if( target != null )
				{
					return new FlyToTarget( target, targets.validate );
				}
			}

			return null;
		}

		/// <summary>
		/// Removable blockers are preferred, and plain gems are used only if no blocker qualifies.
		/// </summary>
		Entity FindNonObjectiveTargetEntity( [CanBeNull] Match match )
		{
			return pool.entities.Random(
					e =>
						e.IsRemovableBlocker()
						&& CanBeTargeted(e, match)
				)
				??
				pool.entities.Random(
					e =>
						e.IsGem()
						&& CanBeTargeted(e, match)
				);
		}

		bool CanBeTargeted(Entity e, [CanBeNull] Match match)
		{
			// Excludes dead, matched and already reserved entities. Entities that cannot be hit
			// remain eligible if objective removers trigger them.
			return e != null 
				&& ( e.canBeHit || e.triggerByObjectiveRemover )
				&& e.hitpoints > 0
				&& !e.matched
				&& !currentlyTargeted.Contains(e)
				&& (match == null || !match.entities.Contains(e) );
		}

        public bool OnFillTargetsForSpecialObjective( Targets targets, Entity org, Objective objective )
        {
	        // Both super gem objective types target every super gem, with no amount limit.
	        if( objective.type == SuperGemBlastObjective || objective.type == "SuperGemObjective" )
	        {
		        targets.Set( e => e.isSuperGem );

		        return true;
	        }

			return false;
        }

        void ReleaseTarget( Entity target )
        {
			// The highlight is removed before the reservation is dropped.
			target.DisableHighlight( true );
	        currentlyTargeted.Remove( target );
        }

		public void OnLevelEditorInitBrushes( List<BrushGroup> brushGroups )
		{
			brushGroups.AddSimpleBrushGroup(Layer.Item, "SwappableObjectiveRemover", "#");
		}

		/// <summary>
		/// Offers two editor objectives: collecting these items in a random colour, and blasting
		/// super gems.
		/// </summary>
		public void OnLevelEditorInitPossibleObjectives(List<Objective> possibleObjectives)
		{
			possibleObjectives.Add(new Objective { 
				type = "SwappableObjectiveRemover",
				color = EntityColor.Random,
				autoAmount = true
			});

			possibleObjectives.Add(new Objective { 
				type = SuperGemBlastObjective,
				autoAmount = true
			});
		}
	}
}
