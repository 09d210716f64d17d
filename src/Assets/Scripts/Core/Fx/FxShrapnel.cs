/*
 * Sends shrapnel pieces toward the diagonal corners around this object that are valid grid cells,
 * then shows a flash and destroys the object. Start spawns the pieces with staggered start delays
 * and sets Duration to the longest piece motion plus BeforeExplosionDelay. The coroutine waits
 * that Duration, enables the flash, waits DestroyDelay and then destroys the object.
 */
using System.Collections;
using UnityEngine;

namespace PuzzleCore
{
    public class FxShrapnel : MonoBehaviour
    {
        [Inject]
        private Grid grid;
        public GameObject ExplosionFlash;
        public GameObject ShrapnelPrefab;
        public float ShrapnelDelay;
        public float BeforeExplosionDelay;
        public float DestroyDelay;

        public float Duration { get; private set; }

        protected void Awake()
        {
            // Fills grid before Start reads it.
            Injector.Inject(this);

            if (ExplosionFlash != null)
            {
                ExplosionFlash.SetActive(false);
            }
        }

        protected void Start()
        {
            const int SHRAPNEL_COUNT = 4;

            Vector3[] positions = new Vector3[]
            {
                transform.localPosition + new Vector3(-1, 1), 
                transform.localPosition + new Vector3(1, 1), 
                transform.localPosition + new Vector3(1, -1), 
                transform.localPosition + new Vector3(-1, -1)
            };

            // Only spawned pieces advance the delay: with ShrapnelDelay 0.1 and one off-grid
            // corner, the three pieces start at 0, 0.1 and 0.2.
            var accumulatedDelay = 0.0f;

            for (var i = 0; i < SHRAPNEL_COUNT; ++i)
            {
                var position = positions[i];

                if (!grid.IsValidPosition(position.RoundToIntVector2()))
                {
                    continue;
                }

                var shrapnelObject = Obj.CreateGameObject(ShrapnelPrefab, transform.parent.gameObject);
                shrapnelObject.transform.rotation = Quaternion.identity;

                var motion = shrapnelObject.LoadOrCreateMotion(position, accumulatedDelay);

                accumulatedDelay += ShrapnelDelay;
                // Keeps the longest single motion, so a motion of 0.5 with BeforeExplosionDelay
                // 0.2 makes the flash appear at 0.7 seconds.
                Duration = Mathf.Max(Duration, motion.Duration);
            }

            Duration += BeforeExplosionDelay;

            StartCoroutine(ExplodeEnum(Duration));
        }

        private IEnumerator ExplodeEnum(float duration)
        {
            yield return new WaitForSeconds(duration);

            ExplosionFlash.SetActive(true);

            yield return new WaitForSeconds(DestroyDelay);

            Obj.Destroy(gameObject);
        }
    }
}
