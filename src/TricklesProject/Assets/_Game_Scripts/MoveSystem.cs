/*
 * Moves each entity in movingEntities toward its move target every frame and refreshes its view. A
 * move either interpolates linearly over a fixed time or accelerates along a direction. When the
 * duration is still negative, it is filled in on the entity's first processed frame. Once time
 * runs out, the entity snaps to its target, is flagged approaching and leaves the group.
 * speedUpFactor scales the progress of every move until ResetSpeedup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
    [Serializable]
    public class MoveSystemAnimationConfig
    {
        public const float MOVE_EPSILON = 0.05f;

        public bool useAcceleration;
        public float linearTimePerUnit = 0.12f;
        public float minSpeed = 3f;
        public float accel = 12f;
    }

    public class MoveSystem : Controller
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed MoveSystem.
        /// </summary>
        public static MoveSystem instance;

        [Inject] private Events events;
        [Inject] private Grid grid;
        [Inject] private Configuration configuration;

        public Group<Entity> movingEntities = new Group<Entity>();
        private float speedUpFactor = 1.0f;

        public MoveSystem()
        {
            instance = this;
            ResetSpeedup();
        }

        public bool HasMovingEntities
        {
            get { return movingEntities.Count > 0; }
        }

        private MoveSystemAnimationConfig AnimationConfig
        {
            get { return configuration.core.animations.moveSystem; }
        }

        public void ProcessMovingEntities()
        {
            foreach (var item in movingEntities)
            {
                // Entities pending destruction are neither advanced nor removed from the group.
                if (item.willBeDestroyed)
                {
                    continue;
                }

                InitializeMoveFromConfig(item);

                item.move.time += Engine.deltaTime;

                if (item.move.time < item.move.duration)
                {
                    if (item.move.useAcceleration)
                    {
                        // Speed grows every frame. For example, with accel 12 and a frame of 0.02
                        // s, speed rises by 0.24 per frame before the step is taken.
                        item.move.speed += AnimationConfig.accel * Engine.deltaTime;
                        var step = item.move.speed * Engine.deltaTime * speedUpFactor;
                        item.position += step * item.move.dir;
                    }
                    else
                    {
                        float t = item.move.time / item.move.duration;
                        // Vector2.Lerp clamps progress to 1. With a factor of 2, the entity
                        // reaches its target at half the duration and stays there until time runs
                        // out.
                        var progress = t * speedUpFactor;
                        item.position = Vector2.Lerp(item.move.origin, item.move.target, progress);
                    }
                }
                else
                {
                    // Snapping to the target removes any distance left over from the per-frame
                    // steps.
                    item.position = item.move.target;
                    item.move.approaching = true;
                    movingEntities.Remove(item);
                }

                UpdateView(item);
                // A synced entity copies the leader's position and target, so both move as one.
                if (item.move.syncedEntity != null)
                {
                    item.move.syncedEntity.position = item.position;
                    item.move.syncedEntity.move.target = item.move.target;
                    UpdateView(item.move.syncedEntity);
                }
            }
        }

        public void SpeedUp(float factor)
        {
            speedUpFactor = factor;
        }

        public void ResetSpeedup()
        {
            speedUpFactor = 1.0f;
        }

        private void InitializeMoveFromConfig(Entity e)
        {
            // A negative duration means the move has not been set up yet.
            if (e.move.duration < 0f)
            {
                if (e.move.useAcceleration)
                {
                    var distance = Vector3.Distance(e.move.target, e.move.origin);
                    // Accelerated moves take their duration from the distance, minSpeed and accel.
                    // Starting speed is raised to at least minSpeed.
                    e.move.duration = FxMotion.ComputeMotionDuration(distance, AnimationConfig.minSpeed,
                        AnimationConfig.accel);
                    e.move.speed = Mathf.Max(AnimationConfig.minSpeed, e.move.speed);
                }
                else
                {
                    // Linear moves take linearTimePerUnit whatever the distance, 0.12 s by
                    // default.
                    e.move.duration = AnimationConfig.linearTimePerUnit;
                }
            }
        }

        private void UpdateView(Entity e)
        {
            if (e.view != null)
            {
                e.view.UpdateView();
            }
        }
    }
}
