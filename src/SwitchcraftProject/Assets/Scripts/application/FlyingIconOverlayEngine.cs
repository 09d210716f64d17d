/*
 * Plays an overlay animation of several icons flying along a curved path between two points, using
 * a dedicated camera that is active only while an animation runs. Animate starts a coroutine that
 * clones the hidden prefab once per icon. Each clone's appearance, sound and flight are staggered
 * by spawnDelay; its scale is optionally tweened, and the clone is destroyed on arrival. All
 * per-icon sequences sit inside one DOTween sequence, and the coroutine waits for that sequence to
 * complete before turning the camera off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.city;
using DG.Tweening;

namespace alsanor.switchcraft.application
{
    public class FlyingIconOverlayEngine : MonoBehaviour, IInjectable
    {
        public Camera cam;
        public FlyingIcon flyingIconPrefab;

        private void Awake()
        {
            cam.depth = UICameraDepthHelper.GetDepth(this);
            cam.gameObject.SetActive(false);
        }

        public Coroutine Animate(Data data)
        {
            return StartCoroutine(AnimateRoutine(data));
        }

        private IEnumerator AnimateRoutine(Data data)
        {
            cam.gameObject.SetActive(true);
            var resultSequence = DOTween.Sequence();

            // The waypoint is the midpoint pushed one unit sideways, perpendicular to the travel
            // direction in the XY plane, so the Catmull-Rom path bows. For example, from (0,0) to
            // (4,0): center (2,0), direction (2,0), perpendicular (0,1), waypoint (2,1).
            var center = (data.to + data.from)/2;
            var direction = center - data.from;
            var perpendicular = new Vector3(-direction.y, direction.x).normalized;
            var waypoint = center + perpendicular;

            // The template is deactivated so every clone starts hidden until its own spawn
            // callback activates it.
            flyingIconPrefab.gameObject.SetActive(false);
            for (int i = 0; i < data.amount; i++)
            {
                FlyingIcon flyingIcon = Instantiate(flyingIconPrefab, transform, false);
                // The first icon starts exactly at from; every later icon starts 0.3 units away in
                // a random direction.
                flyingIcon.transform.position = i > 0 ? data.from + GetRandomOffset() : data.from;

                if (data.sprite != null)
                {
                    flyingIcon.spriteRenderer.sprite = data.sprite;
                }

                // Each icon's appear callback, sound and flight all start at the same delay. With
                // spawnDelay 0.12, the third icon (i = 2) starts at 0.24 seconds.
                float delay = i*data.spawnDelay;
                var tween = flyingIcon.transform.DOPath(new[] { waypoint, data.to }, data.FlyTime, PathType.CatmullRom);
                var flyingIconDestroyTweenSequence = DOTween.Sequence()
                .InsertCallback(delay, () =>
                {
                    flyingIcon.gameObject.SetActive(true);
                    AudioService.PlaySound("coin_collected");
                })
                .Insert(delay, tween)
                .OnComplete(() =>
                {
                    Destroy(flyingIcon.gameObject);
                });

                // Scale is set and tweened only when the two scales differ by more than 0.001;
                // otherwise the clone keeps the template's scale.
                if (Mathf.Abs(data.fromScale - data.toScale) > 0.001f)
                {
                    flyingIconDestroyTweenSequence
                        .InsertCallback(delay, () =>
                        {
                            flyingIcon.transform.localScale = data.fromScale * Vector3.one;
                        })
                        .Insert(delay, flyingIcon.transform.DOScale(data.toScale, data.FlyTime));
                }

                resultSequence.Insert(0, flyingIconDestroyTweenSequence);
            }
            yield return resultSequence.WaitForCompletion();
            cam.gameObject.SetActive(false);
        }

        private static Vector3 GetRandomOffset()
        {
            return 0.3f * ((Vector3) Random.insideUnitCircle).normalized;
        }

        public class Data
        {
            public int amount;
            public Vector3 from, to;
            public float fromScale = 1;
            public float toScale = 1;
            public Sprite sprite;
            public float speed = 10;
            public float spawnDelay = 0.12f;
            /// <summary>
            /// Every icon flies for the same duration; for example, a distance of 5 at speed 10
            /// gives 0.5 seconds.
            /// </summary>
            public float FlyTime => Vector3.Distance(from, to) / speed;
            /// <summary>
            /// Because flights are equal in length, arrivals are spaced like spawns; for example, 5
            /// icons with a 0.12 delay give 0.48 seconds between the first and last arrival.
            /// </summary>
            public float TimeFromFirstHitToLast => (amount - 1)*spawnDelay;
        }
    }
}
