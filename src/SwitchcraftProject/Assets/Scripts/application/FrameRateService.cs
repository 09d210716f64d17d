/*
 * Sets Application.targetFrameRate from two inputs: a set of outstanding high-frame-rate request
 * tokens and a cap applied for low-performance devices or battery-friendly mode. Callers push a
 * request to get a token and pop it to release the request. While any token is outstanding the
 * target is 60, or 30 when either flag is set; with none outstanding it is 30. Separately,
 * StartPerformanceDetection arms a countdown, and Update counts slow frames until the countdown
 * expires. The device is then classified, which can change the cap.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using alsanor.spiritbubbles;
using Debug = UnityEngine.Debug;

namespace alsanor.switchcraft.application
{
    /// <summary>
    /// An opaque handle that is compared only by identity in the token set and reused through a
    /// pool.
    /// </summary>
    public class FrameRateToken
    {
    }

    /// <summary>
    /// Service that helps apply general performance measurements to the app's behaviour.
    /// It is not guaranteed that a device will allow those.
    /// </summary>
    public class FrameRateService : MonoBehaviour, IFrameRateService, IInjectable
    {
        class FrameRateTokenPool : StackBasedGenericPool<FrameRateToken>
        {

        }

        private static FrameRateService _instance;
        /// <summary>
        /// Looks up the scene instance on first access and caches it; it stays null while none
        /// exists.
        /// </summary>
        public static FrameRateService Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = FindObjectOfType<FrameRateService>();
                }
                return _instance;
            }
        }

        private bool _isLowPerformanceDevice;
        private bool _isInBatteryFriendlyMode = false;
        private const int HIGH_FPS = 60;
        private const int LOW_FPS = 30;

        //MS threshold for 60 FPS is 16.666ms per frame, for 30 FPS is 33.333ms per frame.
        private const float SLOW_FRAME_SECONDS_THRESHOLD = 0.05f;
        //Up to 30% of slow frames won't disqualify for a high FPS (we don't want a hiccup at startup to affect all future sessions).
        private const float SLOW_FRAMES_FRACTION_THRESHOLD = 0.30f;

        /// <summary>
        /// A measurement needs strictly more than this many frames. With fewer, the previous
        /// low-performance flag is left unchanged.
        /// </summary>
        private const int MIN_FRAMES_FOR_PERFORMANCE_MEASUREMENT = 10;

        /// <summary>
        /// For example, an outstanding request with battery mode on gives 30; with neither flag set
        /// it gives 60.
        /// </summary>
        private int AdjustedHighFPS => 
            _isLowPerformanceDevice || _isInBatteryFriendlyMode ? LOW_FPS : HIGH_FPS;

        private FrameRateTokenPool _tokenPool = new FrameRateTokenPool();
        private HashSet<FrameRateToken> _tokens = new HashSet<FrameRateToken>();

        /// <summary>
        /// Each push adds a new pooled token, and the high rate lasts until every outstanding token
        /// has been popped.
        /// </summary>
        public FrameRateToken PushRequestHighFrameRate()
        {
            var token = _tokenPool.Spawn();
            _tokens.Add(token);
            UpdateHighFrameRate();
            return token;
        }

        /// <summary>
        /// Despawned tokens go back to the pool and a later push can hand them out again, so a
        /// caller must drop its token after popping it.
        /// </summary>
        public void PopRequestHighFrameRate(FrameRateToken token)
        {
            _tokens.Remove(token);
            _tokenPool.Despawn(token);
            UpdateHighFrameRate();
        }

        public void SetBatteryFriendlyMode(bool isInBatteryFriendlyMode)
        {
            _isInBatteryFriendlyMode = isInBatteryFriendlyMode;
            UpdateHighFrameRate();
        }

        private void UpdateHighFrameRate()
        {
            // For example, two pushes followed by one pop still leave one token, so the high rate
            // stays on. With no tokens the rate is 30 whatever the flags say.
            Application.targetFrameRate = _tokens.Count > 0 ? AdjustedHighFPS : LOW_FPS;
        }
        
        private bool _isDetectingPerformance;
        private bool _isPaused;
        private int _framesAboveThreshold;
        private int _totalFrames;
        private float _performanceMeasurementTimer;

        public void StartPerformanceDetection(float measurementDuration)
        {
            SBDebug.AddBreadcrumb("StartPerformanceDetection "+measurementDuration);
            // Clearing the counters first means a second start throws away any partial
            // measurement.
            Reset();
            _isDetectingPerformance = true;
            _performanceMeasurementTimer = measurementDuration;
        }

        public void FinishPerformanceDetection()
        {
            SBDebug.AddBreadcrumb("FinishPerformanceDetection");
            _isDetectingPerformance = false;
            // For example, 30 slow frames out of 100 gives 0.30, which meets the threshold and
            // marks the device low-performance. With 29 slow frames the device is marked not
            // low-performance, so a new measurement can also clear an earlier flag.
            if (_totalFrames > MIN_FRAMES_FOR_PERFORMANCE_MEASUREMENT)
            {
                var isLowPerformance = (float) _framesAboveThreshold/_totalFrames >= SLOW_FRAMES_FRACTION_THRESHOLD;
                SetIsLowPerformanceDevice(isLowPerformance);
            }
        }

        private void SetIsLowPerformanceDevice(bool isLowPerformance)
        {
            SBDebug.AddBreadcrumb("SetIsLowPerformanceDevice "+isLowPerformance);
            _isLowPerformanceDevice = isLowPerformance;
            UpdateHighFrameRate();
        }

        private void Reset()
        {
            _isDetectingPerformance = false;
            _framesAboveThreshold = 0;
            _totalFrames = 0;
        }

        private void Update()
        {
            // Paused frames are skipped. Unscaled delta time ignores Time.timeScale, so
            // slow-motion gameplay does not count as slow frames.
            if (_isDetectingPerformance && !_isPaused)
            {
                var frametime = Time.unscaledDeltaTime;
                if (frametime > SLOW_FRAME_SECONDS_THRESHOLD)
                {
                    _framesAboveThreshold++;
                }
                _totalFrames++;
                // The countdown is in real seconds. Detection ends on the first frame that drops
                // it below zero, and that frame has already been counted.
                _performanceMeasurementTimer -= frametime;
                if (_performanceMeasurementTimer < 0)
                {
                    FinishPerformanceDetection();
                }
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            // Reset also clears _isDetectingPerformance, so resuming ends the current measurement
            // without classifying the device. A new StartPerformanceDetection call is needed to
            // measure again.
            if(_isDetectingPerformance && _isPaused && !isPaused)
            {   //We don't want to record switching the app.
                Reset();
            }
            _isPaused = isPaused;
        }
    }
}
