/*
 * Tracks frame rate using real time since startup. OnStartLevel must run first to set the level
 * and interval baselines. Each Update that finds more than one second elapsed closes the interval
 * and lowers the minimum FPS if needed. Every Update then writes that minimum, plus the average
 * since level start, into the round's tracking data when that data exists.
 */
using UnityEngine;

namespace PuzzleCore
{
    public class TrackFps : Feature, IUpdatable
    {
        [Inject] private Round round;

        private float timeAtLevelStart;
        private int frameCountAtLevelStart;

        private float timeAtIntervalStart;
        private int frameCountAtIntervalStart;

        private int minFps;
        private const float INTERVAL = 1f;

        public void OnStartLevel()
        {
            ResetIntervalValues();
            timeAtLevelStart = timeAtIntervalStart;
            frameCountAtLevelStart = frameCountAtIntervalStart;
            minFps = int.MaxValue;
        }

        private void ResetIntervalValues()
        {
            timeAtIntervalStart = Time.realtimeSinceStartup;
            frameCountAtIntervalStart = Time.frameCount;
        }

        public void Update()
        {
            float timeDif = Time.realtimeSinceStartup - timeAtIntervalStart;
            if (timeDif > INTERVAL)
            {
                int frameDif = Time.frameCount - frameCountAtIntervalStart;
                float fps = frameDif / timeDif;
                if (fps < minFps)
                {
                    // Truncated: 119 frames over 2.1 s gives 56.7, which is stored as 56.
                    minFps = (int)fps;
                }

                ResetIntervalValues();
            }

            if (round.tracking != null)
            {
                // Until the first interval closes, this still writes int.MaxValue.
                round.tracking.fps.min = minFps;
                round.tracking.fps.avg = (int)((Time.frameCount - frameCountAtLevelStart) / (Time.realtimeSinceStartup - timeAtLevelStart));
            }
        }
    }
}
