/*
 * Moves one visual effect from a start point toward a target entity that may change, move or
 * disappear while it flies. The owner calls Fly once per frame and keeps the object while it
 * returns true. Fly checks the current target or asks the findTarget delegate for a new one, and
 * times out if no target appears within timeout seconds of the current leg's start. Otherwise it
 * passes the elapsed leg time to the doFly delegate, whose return value decides arrival. Callbacks
 * registered through the chainable On methods run at each stage, and progress carries over when
 * the destination moves so curve-driven scale and rotation stay continuous.
 */
using UnityEngine;

namespace PuzzleCore
{

    public enum FlyToTargetType
    {
        None,
        Urgent,
        Medium,
        Low,
        LowNowReplace,
        MediumNowReplace,
        UrgentNowReplace
    }

    public class FlyTo
    {
        public FlyToTarget target;
        public Transform view { get; private set; }
        public float timePerUnit;
        public float distance;
        public float duration;
        public Vector2 startPos;
        Vector2 currentPos;
        public float initialStartTime;
        public float currentDestinationStartTime;
        public float timeout;
        public float progress;
        public bool destroyWhenTargetReached = true;
        /// <summary>
        /// A value of -1 means not yet measured; RefreshTargetPosition fills it once from the first
        /// leg's distance and never changes it afterwards.
        /// </summary>
        public float initialDistance = -1;
        public FlyToEffectOptionsView effectOptions;
        IntVector2 currentTargetPos;

        /// <summary>
        /// Goes negative once the current leg's duration has passed, and counts any remaining start
        /// delay as flying time.
        /// </summary>
        public float timeLeftFlying { get { return currentDestinationStartTime + duration - Engine.time; } }

        public delegate void DoTimeout(FlyTo flyTo);
        public delegate void DoWaitForTarget(FlyTo flyTo, float time, float delta);
        public delegate void DoTargetFound(FlyTo flyTo);
        public delegate void DoTargetLost(Entity previousTarget);
        public delegate void DoStartFlying(FlyTo flyTo);
        public delegate bool DoFly(FlyTo flyTo, float time, float delta, bool changedDestination);
        public delegate void DoTargetReached(FlyTo flyTo);
        public delegate FlyToTarget FindTarget(FlyTo flyTo, float time);
        public delegate Vector3 DoGetScale(FlyTo flyTo);
        public delegate float DoGetRotation(FlyTo flyTo);
        public delegate float DoGetModifiedMove(FlyTo flyTo, float t);
        DoTimeout doTimeout;
        DoTargetFound doTargetFound;
        DoTargetLost doTargetLost;
        DoStartFlying doStartFlying;
        DoFly doFly;
        DoWaitForTarget doWaitForTarget;
        DoTargetReached doTargetReached;
        FindTarget findTarget;
        DoGetScale doGetScale;
        DoGetRotation doGetRotation;
        public DoGetModifiedMove doGetModifiedMove;

        /// <summary>
        /// A virtual full leg length, chosen so that the remaining distance divided by it equals 1
        /// minus progress. This lets progress carry over when the destination changes instead of
        /// dropping back to 0.
        /// </summary>
        float possiblyStretchedDistance;

        /// <summary>
        /// The delay only pushes back the first leg's start time. For example, at time 10 with
        /// delay 0.5 and deltaTime 0.02, SetStartTimeAndPos turns 10.5 into 10.48.
        /// </summary>
        public FlyTo(FindTarget findTarget, Transform view, Vector2 startPos, float timePerUnit, float timeout, float delay, DoFly doFly)
        {
            this.findTarget = findTarget;
            this.currentPos = startPos;
            this.timePerUnit = timePerUnit;
            this.timeout = timeout;
            this.doFly = doFly;
            this.initialStartTime = Engine.time;
            this.currentDestinationStartTime = initialStartTime + delay;
            SetStartTimeAndPos();
            SetView(view);
        }

        /// <summary>
        /// Get a scale between range specified by EffectAttribute Controller by using a animation curve, if effect uses one.
        /// </summary>
        public static Vector3 GetScaleBySamplingCurve(FlyTo flyTo)
        {
            if (flyTo.view != null && flyTo.effectOptions != null && flyTo.effectOptions.scaleCurve != null)
            {
                // The scale is uniform on all three axes and follows the curve over progress, from
                // 0 at the start to 1 on arrival.
                return Vector3.one * flyTo.effectOptions.scaleCurve.Evaluate(flyTo.progress);
            }
            else
            {
                return Vector3.one;
            }
        }

        public static float GetModifiedMoveBySamplingCurve(FlyTo flyTo, float t)
        {
            if (flyTo.view != null && flyTo.effectOptions != null && flyTo.effectOptions.moveCurve != null)
            {
                // The move factor is capped at 1, and defaults to 1 when no move curve is set.
                return Mathf.Min(flyTo.effectOptions.moveCurve.Evaluate(t), 1.0f);
            }
            else
            {
                return 1.0f;
            }
        }

        public static float GetRotationBySamplingCurve(FlyTo flyTo)
        {
            if (flyTo.view != null && flyTo.effectOptions != null && flyTo.effectOptions.rotationCurve != null)
            {
                // Rotation goes back to 0 once the effect has arrived.
                if (flyTo.progress >= 1)
                {
                    return 0;
                }
                // Multiplying by initialDistance makes the first leg's length scale the rotation
                // angle, so longer flights turn further.
                return flyTo.effectOptions.rotationCurve.Evaluate(flyTo.progress) * flyTo.initialDistance;
            }
            else
            {
                return 0;
            }
        }

        void SetStartTimeAndPos()
        {
            startPos = currentPos;
            // The start time never moves into the past, and is then set back by one frame so the
            // first update already sees about one deltaTime of elapsed time.
            currentDestinationStartTime = Mathf.Max(currentDestinationStartTime, Engine.time) - Engine.deltaTime;
        }

        public bool UpdatePosition(Vector2 pos)
        {
            // Progress is measured from the position before the new one is stored, so it trails
            // the drawn position by one update. If either distance is 0, progress becomes 1.
            float distanceLeft = Vector2.Distance(currentPos, target.entity.move.target);
            progress = 1.0f - (distanceLeft > 0.0f && possiblyStretchedDistance > 0.0f ? distanceLeft / possiblyStretchedDistance : 0.0f);
            currentPos = pos;
            if (view != null)
            {
                view.localPosition = currentPos;
                if (doGetScale != null)
                {
                    view.transform.localScale = doGetScale(this);
                }
                if (doGetRotation != null)
                {
                    view.transform.rotation = Quaternion.Euler(0, 0, doGetRotation(this));
                }
            }

            // Arrival needs both full progress and the target entity standing on its own move
            // destination.
            return Mathf.Approximately(progress, 1.0f) && target.entity.position == target.entity.move.target;
        }

        public void SetView(Transform view)
        {
            if (view != null)
            {
                // A null view is ignored, which keeps the previous view and its effect options.
                effectOptions = view.GetComponent<FlyToEffectOptionsView>();
                this.view = view;
            }
        }

        public bool UpdateTarget()
        {
            bool newTargetFound = false;
            // A new search happens only when there is no target or the current one has failed
            // validation.
            if (target == null || !CheckIsTargetStillValid(target.entity))
            {
                if (target != null)
                {
                    // This must run before SetTarget, because TargetLost reads the old target's
                    // entity.
                    TargetLost();
                }
                // The finder receives the seconds elapsed since the current leg started.
                SetTarget(findTarget(this, Engine.time - currentDestinationStartTime));
                newTargetFound = target != null;
            }
            return newTargetFound;
        }

        public void SetTarget(FlyToTarget target)
        {
            if (target != null && target.entity != null)
            {
                this.target = target;
                // startPos is reset to currentPos first, because RefreshTargetPosition measures
                // the new leg from it.
                SetStartTimeAndPos();
                RefreshTargetPosition();
                TargetFound();
            }
            else
            {
                // A target without an entity counts as no target.
                this.target = null;
            }
        }

        void RefreshTargetPosition()
        {
            // For example, a 3-unit leg with timePerUnit 0.1 gives a duration of 0.3 seconds.
            distance = Vector3.Distance(startPos, target.entity.move.target);
            if (initialDistance == -1)
            {
                initialDistance = distance;
            }
            // This step still uses the old currentTargetPos, which is overwritten below, so
            // progress is taken against the leg being left.
            if (possiblyStretchedDistance != 0)
            {
                float distanceLeftFromPossiblyStretchedDistance = Vector2.Distance(currentPos, currentTargetPos);
                progress = 1.0f - (distanceLeftFromPossiblyStretchedDistance / possiblyStretchedDistance);
            }
            duration = distance * timePerUnit;
            currentTargetPos = target.entity.move.target;
            // For example, with progress 0.5 and 4 units left, the stretched distance is 8. At
            // progress 1 or more it becomes float.MaxValue, so later progress stays near 1.
            possiblyStretchedDistance = progress < 1.0f ? Vector2.Distance(currentPos, target.entity.move.target) / (1.0f - progress) : float.MaxValue;
        }

        bool CheckIsTargetStillValid(Entity entity)
        {
            if (entity == null || entity.willBeDestroyed)
            {
                return false;
            }
            else
            {
                if (target.validationFunc != null)
                {
                    // A validation function, when present, fully decides validity for entities not
                    // already marked for destruction.
                    return target.validationFunc(entity);
                }
                else
                {
                    return !entity.willBeDestroyed;
                }
            }
        }

        void WaitForTarget()
        {
            if (doWaitForTarget != null)
            {
                doWaitForTarget(this, Engine.time - currentDestinationStartTime, Engine.deltaTime);
            }
        }

        void TargetFound()
        {
            if (doTargetFound != null)
            {
                doTargetFound(this);
            }
        }

        void TargetLost()
        {
            if (doTargetLost != null)
            {
                doTargetLost(target.entity);
            }
        }

        void StartFlying()
        {
            if (doStartFlying != null)
            {
                doStartFlying(this);
            }
            if (effectOptions != null)
            {
                PlayAnimationIfPossible(effectOptions.onStartFlyingClip);
            }
        }

        void TargetReached()
        {
            if (doTargetReached != null)
            {
                doTargetReached(this);
            }
            if (view != null)
            {
                if (effectOptions != null)
                {
                    PlayAnimationIfPossible(effectOptions.onTargetReachedClip);
                }
                // When effect options exist, they handle the delayed destruction, which lets the
                // reached clip play out.
                if (destroyWhenTargetReached)
                {
                    if (effectOptions != null)
                    {
                        effectOptions.DestroyAfterKeepAliveTime();
                    }
                    else
                    {
                        Obj.Destroy(view.gameObject);
                    }
                }
            }
        }

        void Timeout()
        {
            // A timeout callback replaces the default destruction, so the view is then kept unless
            // the callback removes it.
            if (doTimeout != null)
            {
                doTimeout(this);
            }
            else if (view != null)
            {
                Obj.Destroy(view.gameObject);
            }
        }

        void PlayAnimationIfPossible(AnimationClip clip)
        {
            if (effectOptions != null)
            {
                effectOptions.PlayAnimationIfPossible(clip);
            }
        }

        public bool Fly()
        {
            // The target is settled before anything else, so a newly found target refreshes its
            // leg before this frame's timing checks.
            bool newTargetFound = UpdateTarget();
            Entity targetEntity = this.target == null ? null : this.target.entity;
            bool keepAlive = true;
            if (targetEntity == null)
            {
                // The timeout counts from the current leg's start time, which is reset on each new
                // target or destination change.
                if (currentDestinationStartTime + timeout < Engine.time)
                {
                    Timeout();
                    keepAlive = false;
                }
                else
                {
                    WaitForTarget();
                }
            }
            if (targetEntity != null)
            {
                bool changedDestination = false;
                // A newly found target has already been refreshed by SetTarget, so only an
                // existing target is checked for a moved destination.
                if (!newTargetFound)
                {
                    changedDestination = currentTargetPos != targetEntity.move.target;
                    if (changedDestination)
                    {
                        SetStartTimeAndPos();
                        RefreshTargetPosition();
                    }
                }
                bool changedConditions = changedDestination || newTargetFound;
                float time = Engine.time;
                // Nothing moves until the start delay has passed.
                if (time >= currentDestinationStartTime)
                {
                    // StartFlying fires only on the frame whose deltaTime window contains the
                    // leg's start time.
                    if (currentDestinationStartTime > Engine.time - Engine.deltaTime)
                    {
                        StartFlying();
                    }
                    float effectTime = Engine.time - currentDestinationStartTime;

                    // changedConditions tells the fly delegate that startPos, distance and
                    // duration were just recomputed.
                    bool targetReached = doFly(this, effectTime, Engine.deltaTime, changedConditions);
                    if (targetReached)
                    {
                        TargetReached();
                        keepAlive = false;
                    }
                }
            }
            return keepAlive;
        }

        /// <summary>
        /// Each On method replaces any earlier callback of its kind and returns this same object,
        /// so calls can be chained after construction.
        /// </summary>
        public FlyTo OnTimeout(DoTimeout doTimeout)
        {
            this.doTimeout = doTimeout;
            return this;
        }

        public FlyTo OnWaitForTarget(DoWaitForTarget doWaitForTarget)
        {
            this.doWaitForTarget = doWaitForTarget;
            return this;
        }

        public FlyTo OnTargetFound(DoTargetFound doTargetFound)
        {
            this.doTargetFound = doTargetFound;
            return this;
        }

        public FlyTo OnTargetLost(DoTargetLost doTargetLost)
        {
            this.doTargetLost = doTargetLost;
            return this;
        }

        public FlyTo OnStartFlying(DoStartFlying doStartFlying)
        {
            this.doStartFlying = doStartFlying;
            return this;
        }

        public FlyTo OnTargetReached(DoTargetReached doTargetReached)
        {
            this.doTargetReached = doTargetReached;
            return this;
        }

        public FlyTo OnGetScale(DoGetScale doGetScale)
        {
            this.doGetScale = doGetScale;
            return this;
        }

        public FlyTo OnGetRotation(DoGetRotation doGetRotation)
        {
            this.doGetRotation = doGetRotation;
            return this;
        }

        public FlyTo OnGetModifiedMove(DoGetModifiedMove doGetModifiedMove)
        {
            this.doGetModifiedMove = doGetModifiedMove;
            return this;
        }
    }
}
