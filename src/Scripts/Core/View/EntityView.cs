/*
 * Keeps a board entity's GameObject on the entity's position and drives its legacy Animation: one
 * looping idle clip, plus one-shot clips whose name and end time are tracked so that
 * CurrentAnimation tells what is showing. A slide started with MoveView cancels any earlier one
 * through the shared move field. Destruction goes through an IHitpointsView where there is one, so
 * its destroy animation plays instead of the object being removed at once.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
    /// <summary>The view of an entity on the board: its position follows the entity, and it plays the clips of its
    /// legacy Animation (idle, hint, hit...).</summary>
    public class EntityView : MonoBehaviour
    {
        public const string CreationAnimation = "creation";
        public const string HighlightAnimation = "highlight";

        public Entity entity;

        string idleAnimation;
        string currentAnimation;
        float currentAnimationEnd;
        Animation cachedAnimation;
        IEnumerator move;

        Animation animationComponent
        {
            // The result is cached after the first lookup, which searches inactive children too;
            // while none is found, every access searches again.
            get { return cachedAnimation != null ? cachedAnimation : cachedAnimation = GetComponentInChildren<Animation>(true); }
        }

        public string CurrentAnimation
        {
            // Falls back to the idle clip, which may be null, once the one-shot's end time has
            // passed.
            get { return currentAnimation != null && Engine.time < currentAnimationEnd ? currentAnimation : idleAnimation; }
        }

        public void UpdateView()
        {
            if (entity != null)
            {
                transform.localPosition = entity.position;
            }
        }

        /// <summary>Destroys the view through its hitpoints view's destroy animation where it has one.</summary>
        public void DestroyView()
        {
            var hitpointsView = GetComponent<IHitpointsView>();
            // A hitpoints view that is already destroying is left alone, so a second call does
            // nothing; otherwise it animates down to 0 as destructible, with no match.
            if (hitpointsView != null && !hitpointsView.isDestroying)
            {
                hitpointsView.AnimateHitpoints(0, true, null);
            }
            else if (hitpointsView == null)
            {
                Obj.Destroy(gameObject);
            }
        }

        public void MoveView(Vector2 from, Vector2 to, float duration)
        {
            transform.localPosition = from;
            MoveView(to, duration);
        }

        public void MoveView(Vector2 to, float duration)
        {
            // Replacing move makes an earlier Move loop stop at its next step without snapping to
            // its own target.
            move = Move(transform.localPosition, to, duration);
            this.StartEngineCoroutine(move);
        }

        IEnumerator Move(Vector2 from, Vector2 to, float duration)
        {
            var start = Engine.time;
            var routine = move;
            // With a zero duration the loop is skipped and the view jumps to the target.
            while (routine == move && Engine.time < start + duration)
            {
                transform.localPosition = Vector2.Lerp(from, to, (Engine.time - start) / duration);
                yield return null;
            }
            if (routine == move)
            {
                transform.localPosition = to;
            }
        }

        public void RotateView(float rotationZ)
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, rotationZ);
        }

        public bool HasAnimation(string name)
        {
            return animationComponent != null && animationComponent.GetClip(name) != null;
        }

        /// <summary>Plays the clip (from its start if <paramref name="restart"/>); returns its length, 0 if the view has none.</summary>
        public float PlayAnimation(string name, bool restart = false)
        {
            if (!HasAnimation(name))
            {
                return 0f;
            }
            var state = animationComponent[name];
            if (restart)
            {
                // Without restart, playing a clip that is already running continues from its
                // current time.
                state.time = 0f;
            }
            animationComponent.Play(name);
            currentAnimation = name;
            // Example: played at time 10 with a 0.5 s clip, CurrentAnimation reports it until 10.5
            // and the idle clip after that.
            currentAnimationEnd = Engine.time + state.length;
            return state.length;
        }

        public void SetIdleAnimation(string name)
        {
            if (!HasAnimation(name))
            {
                return;
            }
            idleAnimation = name;
            // The idle clip loops, so it keeps playing whenever no one-shot clip covers it.
            animationComponent[name].wrapMode = WrapMode.Loop;
            animationComponent.Play(name);
        }

        public void StopAnimation(string name)
        {
            if (!HasAnimation(name))
            {
                return;
            }
            animationComponent.Stop(name);
            if (currentAnimation == name)
            {
                currentAnimation = null;
            }
            // Resumes the idle clip unless the idle clip is the one being stopped.
            if (idleAnimation != null && idleAnimation != name)
            {
                animationComponent.Play(idleAnimation);
            }
        }

        /// <summary>Puts the view into the first frame of the clip at once.</summary>
        public void PlayAndSampleImmediately(string name)
        {
            if (!HasAnimation(name))
            {
                return;
            }
            animationComponent[name].time = 0f;
            animationComponent.Play(name);
            animationComponent.Sample();
            // Clearing the current name makes CurrentAnimation report the idle clip, even though
            // the sampled frame stays on screen.
            currentAnimation = null;
        }
    }
}
