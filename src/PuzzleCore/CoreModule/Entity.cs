/*
 * Holds all state of one board piece as plain public fields and component references, plus helpers
 * that start or stop movement, schedule per-entity delayed actions and mark the entity for timed
 * removal. The movement calls register the entity with MoveSystem.instance and may pull it out of
 * ArrivingSystem.instance, so those singletons must exist before they are used. Removal is
 * time-based: Remove and RemoveAnimated only set timeToRemove, and the willBeDestroyed,
 * shouldRemoveThisFrame and can* properties compare it with Engine.time. Reset returns an instance
 * to default field values while keeping its id.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PuzzleCore
{
    public class Entity
    {
        private static int nextId = 0;
        public static int NextId { get { return nextId; } }
        /// <summary>
        /// Restarts id numbering, so the next Entity constructed gets id 0.
        /// </summary>
        public static void ResetId()
        {
            nextId = 0;
        }

        /// <summary>
        /// Each constructed Entity takes the current counter and advances it, so after ResetId the
        /// next three entities get ids 0, 1 and 2.
        /// </summary>
        public int id = nextId++;

        public EntityColor color = EntityColor.None;
        public int hitpoints = 1;
        public float timeAddedToEntities = -1; //Engine.time is still 0 sometimes so we need to differentiate between added this frame and not added.

        public bool matchable;
        public bool matched, hitBlocking, hitable = true, hittableByNeighbors, destructable = true, interactable = true;
        public Match hitByMatch;
        public float dissolveDuration;
        public string lookupDefinitionForSmartAssignment;
        public bool swappable;
        public SwapComponent swap;
        public bool trickling, trickled;
        public bool blocking, sticky;
        public HiddenShapeComponent hiddenShape;
        public PortalComponent portal;
        public ShooterComponent shooter;
        /// <summary>
        /// -1 means no spawner; spawnedByIsValid tests for any value above -1.
        /// </summary>
        public int spawnedBy = -1;
        public SpawningComponent spawning;
        public ClimbingGemComponent climbingGem;
        public FlameSpawningComponent flameSpawning;
        public HeatFieldComponent heatFieldComponent;
        public DropItemComponent dropItem;
        public bool blockWater;
        public ExplodingBlockerComponent explodingBlocker;
        public MultiTileBlockerComponent multiTileBlocker;
        public bool blockSupergemPropagation;
        public GemGrowerComponent gemGrower;
        public FrozenTargeterComponent frozenTargeter;
        public bool triggerByObjectiveRemover;

        public BombComponent bomb;
        public BombGemComponent bombGem;
        public FreeMoveGemComponent freeMoves;
        public LineGemComponent lineGem;
        public XBombGemComponent xBombGem;
        public ColorRemoverComponent colorRemover;
        public Layer layer;

        public bool spawnedByIsValid
        {
            get { return spawnedBy > -1; }
        }

        public string type;
        public string definition;

        //this will be resolved via component configuration assignments
        public string configuration;

        public bool needsSmartAssignment;

        //rendering indices for coloring
        public int spriteIndex;

        public int effectIndex;
        public Entity lockedComponents;

        public Vector2 position;
        public IntVector2 predictedPosition;
        public bool targeted;

        public bool isSuperGem;
        public CompleteObjectiveCondition completeObjectiveCondition;

        /// <summary>
        /// Default instance field values, captured once from a fresh Entity on the first Reset and
        /// shared by every later Reset.
        /// </summary>
        private static FieldInfo[] entityFields;
        private static object[] entityFieldValues;

        public string objectiveType;

        public bool triggerBySwapping;
        public bool triggerByDoubleTapping;
        public bool triggerByHitting;
        public bool triggerByDestroying;
        public bool triggered;
        public bool triggerMultipleTimes;

        public bool possibleSpawnPosition;

        public List<DelayedEntityAction> delayedActions;

        public IntVector2 gridPosition {
            get { return ( IntVector2 ) position; }
        }

        /// <summary>
        /// Clears group membership, then copies the cached defaults into every instance field,
        /// public or private; static fields such as nextId are outside Instance binding and stay
        /// untouched.
        /// </summary>
        public void Reset()
        {
            // The id is saved because the field copy below overwrites it with the id of the
            // throwaway template entity.
            int id = this.id;
            Group<Entity>.RemoveFromAllGroups(this);

            if (entityFieldValues == null)
            {
                entityFields = entityFields ?? GetType().GetFields(
                                   BindingFlags.Public |
                                   BindingFlags.NonPublic |
                                   BindingFlags.Instance);
                entityFieldValues = new object[entityFields.Length];
                var newEntity = new Entity();
                // Creating the template consumed an id through the field initializer; decrementing
                // gives that id back so real entities keep consecutive ids.
                --nextId;
                for (int i = 0; i < entityFields.Length; i++)
                {
                    entityFieldValues[i] = entityFields[i].GetValue(newEntity);
                }
            }

            for (int i = 0; i < entityFields.Length; i++)
            {
                entityFields[i].SetValue(this, entityFieldValues[i]);
            }
            this.id = id;
        }

        public void After(float delay, Action<Entity> action)
        {
            if (delayedActions == null) delayedActions = new List<DelayedEntityAction>();
            // Stored as an absolute time, so a delay of 0.5 at Engine.time 3 yields 3.5.
            delayedActions.Add(new DelayedEntityAction() { time = Engine.time + delay, action = action });
        }

        public MoveComponent move;

        public void Move(IntVector2 from, IntVector2 to, float duration = -1f)
        {
            position = from;
            Move(to, duration);
        }

        /// <summary>
        /// Starts a fresh move from the current position with the timer at zero; a negative
        /// duration is passed through unchanged to the move component.
        /// </summary>
        public void Move(IntVector2 to, float duration = -1f)
        {
            move.target = to;
            move.active = true;
            move.time = 0;
            move.origin = position;
            move.duration = duration;
            move.approaching = false;
            trickled = true;
            move.useAcceleration = false;

            MoveSystem.instance.movingEntities.Ensure(this);
            // An entity that was still arriving is taken out of that list and its swap state
            // cleared, so the arrival logic no longer acts on it during the new move.
            if (ArrivingSystem.instance.arrivingEntities.Remove(this))
                ArrivingSystem.instance.ClearSwap(this);
        }

        /// <summary>
        /// Points the move at a new target for falling; unlike Move it can keep the running timer,
        /// speed and origin, and it never touches ArrivingSystem.
        /// </summary>
        public void Trickle(IntVector2 to, bool useAcceleration)
        {
            move.target = to;
            move.active = true;
            move.useAcceleration = useAcceleration;
            // Timer, speed and origin restart unless the entity is approaching with acceleration
            // on and its time is at most 0.05 past its duration; only in that case does the
            // running motion carry on.
            if (!move.approaching || !move.useAcceleration || move.time > move.duration + 0.05f)
            {
                move.time = 0;
                move.speed = 0;
                move.origin = position;
            }
            move.duration = -1f;
            move.approaching = false;
            move.dir = (to - position).normalized;
            trickled = true;

            MoveSystem.instance.movingEntities.Ensure(this);
        }

        public void StopMove()
        {
            move.active = false;
            MoveSystem.instance.movingEntities.Remove(this);
        }

        public float timeToRemove;
        public Entity replaceBy;
        public float keepUntil;
        public float freezeUntil;
        public ReshuffleComponent reshuffle;

        /// <summary>
        /// True once any removal time above zero is set; because the test is &gt; 0, Remove(0)
        /// while Engine.time is 0 leaves the entity counted as alive.
        /// </summary>
        public bool willBeDestroyed
        {
            get { return timeToRemove > 0; }
        }

        /// <summary>
        /// Removal waits for both timeToRemove and keepUntil, so code can hold a doomed entity on
        /// the board by raising keepUntil.
        /// </summary>
        public bool shouldRemoveThisFrame
        {
            get { return timeToRemove > 0 && timeToRemove <= Engine.time && keepUntil <= Engine.time; }
        }

        /// <summary>
        /// Nothing counts as frozen while Engine.time is 0, whatever freezeUntil holds.
        /// </summary>
        public bool isFrozen
        {
            get { return freezeUntil > Engine.time && Engine.time > 0; }
        }

        public bool canMatch {
            get { return matchable && !willBeDestroyed; }
        }

        public bool canBeHit {
            get { return hitable && !willBeDestroyed; }
        }

        public bool canInteract {
            get { return interactable && !willBeDestroyed && !isFrozen; }
        }

        public void Remove(float delay = 0f)
        {
            timeToRemove = Engine.time + delay;
        }

        /// <summary>
        /// Schedules removal for now and, when a view exists, animates its hitpoints down to zero;
        /// that view must carry an IHitpointsView component.
        /// </summary>
        public void RemoveAnimated()
        {
            timeToRemove = Engine.time;
            if (view != null)
                view.GetComponent<IHitpointsView>().AnimateHitpoints(0, true, null);
        }

        public EntityView view;
        public string prefab;

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", gridPosition, type, color, id);
        }

        public string ToShortString()
        {
            return type + " " + id + " " + gridPosition;
        }
    }

    /// <summary>
    /// A candidate player move: origin is the entity that forms the match or trigger, target its
    /// swap partner or null for a tap-only trigger, and match0/match1 the matches found at each
    /// cell.
    /// </summary>
    public class PossibleMove
    {
        public Entity origin, target;
        public float score;
        public Match match0, match1;
    }
}
