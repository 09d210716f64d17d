/*
 * Holds the curves and clips for a flying effect. Its object is removed once a keep-alive delay
 * after reaching the target has passed and no target clip is still playing.
 */
using UnityEngine;

namespace PuzzleCore {

    public class FlyToEffectOptionsView : MonoBehaviour {

        public AnimationCurve scaleCurve;
        public AnimationCurve moveCurve;
        public AnimationCurve rotationCurve;
        public AnimationClip onStartFlyingClip;
        public AnimationClip onTargetReachedClip;

        [SerializeField] float keepAliveTimeAfterTargetReached;
        /// <summary>
        /// Zero means no destruction is scheduled; DestroyAfterKeepAliveTime sets it, so time 10
        /// with keep-alive 0.5 gives 10.5.
        /// </summary>
        float destroyAtTime;
        Animation animation;

        public void DestroyAfterKeepAliveTime() {
            destroyAtTime = Engine.time + keepAliveTimeAfterTargetReached;
            CheckToDestroy();
        }
        void Update() {
            CheckToDestroy();
        }
        void CheckToDestroy() {
            if (destroyAtTime != 0 && destroyAtTime <= Engine.time) {
                if (onTargetReachedClip == null || animation == null || !animation.isPlaying) {
                    Obj.Destroy(gameObject);
                }
            }
        }

        public void PlayAnimationIfPossible(AnimationClip clip) {
            if (clip != null) {
                // The component is looked up once and cached. A missing clip is added under its
                // own name so that Play by name finds it.
                if (animation == null) {
                    animation = GetComponent<Animation>();
                }
                var animationClip = animation.GetClip(clip.name);
                if (!animationClip) {
                    animation.AddClip(clip, clip.name);
                }
                animation.Play(clip.name);
            }
        }
    }
}
