namespace alsanor.switchcraft.application
{
    /// <summary>
    /// Service that helps apply general performance measurements to the app's behaviour.
    /// </summary>
    public interface IFrameRateService
    {
        /// <summary>
        /// Changes the app's refresh rate on platforms which allow to be set. Will never go higher than 30 on low performance devices.
        /// </summary>
        FrameRateToken PushRequestHighFrameRate();

        void PopRequestHighFrameRate(FrameRateToken token);

        /// <summary>
        /// If the user enables this setting, we do not aim to have a high frame rate.
        /// </summary>
        void SetBatteryFriendlyMode(bool isInBatteryFriendlyMode);

        void StartPerformanceDetection(float measurementDuration);
    }
}
