/*
 * Loads, validates and swaps remote configs in two stages. Init builds the underlying service,
 * takes its latest configs as pending, switches them in and starts a background fetch. A
 * successful fetch only refills the pending slot, and the new configs become visible through
 * GetConfig at the next SwitchToPendingConfigs call. Successful or unchanged fetches record a UTC
 * timestamp in PlayerPrefs, which callers use to judge how stale the configs are.
 */
using System;
using System.Globalization;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Services.ConfigServiceV2;
using alsanor.spiritbubbles;

using Conditional = System.Diagnostics.ConditionalAttribute;

namespace alsanor.switchcraft.application
{
    public class ConfigService : IConfigService
    {
        /// <summary>
        /// Pairs a config set with its A/B test string so both are switched in together.
        /// </summary>
        public class PendingConfigsHolder {
            public readonly SBSConfigsHolder configs;
            public readonly string abTests;

            public PendingConfigsHolder(SBSConfigsHolder configs, string abTests) {
                this.configs = configs;
                this.abTests = abTests;
            }
        }

        private const string PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP = "PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP";

        /// <summary>
        /// Null whenever nothing is waiting to be applied; FillPendingConfigs sets it and a switch
        /// clears it.
        /// </summary>
        private PendingConfigsHolder _pendingConfigs;
        
        private SBSConfigsHolder _latestConfigs;

        private SbsConfigService<SBSConfigsHolder> _sbsConfigService;

        /// <summary>
        /// Set while a fetch runs so overlapping FetchConfigs calls return early. Both the result
        /// handler and the exception handler clear it.
        /// </summary>
        private bool _isBusyFetching = false;

        /// <summary>
        /// Reads from the switched-in set, so Init must have run; before the first switch the field
        /// is null.
        /// </summary>
        public virtual T GetConfig<T>() where T : IConfig
        {
            return _latestConfigs.GetConfig<T>();
        }

        public void Init()
        {            
            // A second Init only warns and keeps the existing service and configs.
            if(_sbsConfigService != null)
            {
                SBDebug.LogWarning("ConfigService was already initialized");
                return;
            }

            string appVersion = Versioning.Version.LoadConfigVersion().ToString();
            _sbsConfigService = new SbsConfigService<SBSConfigsHolder>(
                Alsanor.Services.SBS.SBS.Networking,
                SbsEnvironment.CurrentId,
                Alsanor.Services.Tracking.Tracking.Id,
                appVersion,
                SbsEnvironment.CurrentConfigPublicKey);

            FillPendingConfigs();
            SwitchToPendingConfigs();
            FetchConfigs();
        }

        [Conditional("CI")]
        private void CI_ForceBundledConfigsCheck()
        {
            if(DebugOptions.Instance.isForcingBundledConfigs)
            {
                SBDebug.AddBreadcrumb("CONFIG : BUNDLED CONFIGS ONLY");
                _sbsConfigService.ClearConfigCache();
                _sbsConfigService.BundledOnly = true;
            }
        }

        /// <summary>
        /// Calls compile only in the editor. It replaces the active configs directly, bypassing the
        /// pending slot and validation.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void ReloadAllConfigsFromDisk()
        {
            _sbsConfigService.ClearConfigCache();
            _latestConfigs = _sbsConfigService.GetLatest();
        }
        
        public bool IsFetching()
        {
            return _isBusyFetching;
        }

        public virtual bool IsSetup()
        {
            return _sbsConfigService != null;
        }

        private void FillPendingConfigs()
        {
            _pendingConfigs = new PendingConfigsHolder(_sbsConfigService.GetLatest(), _sbsConfigService.AbTests);
        }

        /// <summary>
        /// Does nothing when nothing is pending. Invalid pending configs cause the cache to be
        /// cleared and the pending slot refilled; if those also fail validation, the error is
        /// logged and the switch still goes ahead. The A/B groups for tracking are updated together
        /// with the configs.
        /// </summary>
        public void SwitchToPendingConfigs()
        {
            if (_pendingConfigs != null)
            {
                if (!ValidatePendingConfigs())
                {
                    SBDebug.AddBreadcrumb("Persisted configs are invalid, falling back to bundled");
                    _pendingConfigs = null;
                    _sbsConfigService.ClearConfigCache();
                    FillPendingConfigs();

                    if (!ValidatePendingConfigs())
                    {
                        SBDebug.LogError("Bundled configs did not pass validation.");
                    }
                }

                SBDebug.AddBreadcrumb("SWITCHING CONFIGS");
                _latestConfigs = _pendingConfigs.configs;
                Alsanor.Services.Tracking.Tracking.abTestGroups = _pendingConfigs.abTests;
                _pendingConfigs = null;
            }
        }

        public void FetchConfigs()
        {
            if (_sbsConfigService == null || _isBusyFetching) { return; }
            
            SBDebug.AddBreadcrumb("CONFIG : CHECKING FOR NEW CONFIG ...");
            _isBusyFetching = true;
            Coroutines.Start(Coroutines.Catch(_sbsConfigService.Fetch().ContinueWith(
            (SbsConfigService.Result fetchResult) =>
            {
                switch (fetchResult.result)
                {
                    // Success refills the pending slot without switching. Unchanged also counts as
                    // successful for the timestamp, while Failed leaves the timestamp untouched.
                    case FetchResult.Success:
                        FillPendingConfigs();
                        MarkSuccessfulFetchTime();
                        break;

                    case FetchResult.Failed:
                        SBDebug.AddBreadcrumb("CONFIG : FAILED TO FETCH CONFIG [1]");
                        break;
                
                    case FetchResult.Unchanged:
                        MarkSuccessfulFetchTime();
                        SBDebug.AddBreadcrumb("CONFIG : Unchanged");
                        break;
                
                    default:
                        SBDebug.LogError("CONFIG : Unhandled value: " + fetchResult.result);
                        break;
				}

                _isBusyFetching = false;

                return true;
            }),
            (Exception ex) =>
            {
                SBDebug.AddBreadcrumb("CONFIG : SBS CONFIG SERVICE FETCH ALL EXCEPTION = " + ex.Message);
                SBDebug.AddBreadcrumb("CONFIG : FAILED TO FETCH CONFIG [2]");

                _isBusyFetching = false;
            }));
        }

        /// <summary>
        /// Returns DateTime.MinValue when the key is absent. An unparsable value also leaves the
        /// default MinValue, so either case reads as very old.
        /// </summary>
        public DateTime TimeOfLastSuccessfulFetch()
        {
            if (!PlayerPrefs.HasKey(PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP))
            {
                return DateTime.MinValue;
            }

            string timeStampString = PlayerPrefs.GetString(PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP);
            DateTime.TryParse(timeStampString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timeStamp);
            return timeStamp;
        }

        private void MarkSuccessfulFetchTime()
        {
            // Invariant culture keeps the stored string parseable by TimeOfLastSuccessfulFetch
            // whatever the device locale.
            string timeStamp = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            PlayerPrefs.SetString(PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP, timeStamp);
            PlayerPrefs.Save();
        }

        public static void ResetSuccessfulFetchTime()
        {
            PlayerPrefs.DeleteKey(PLAYER_PREFS_CONFIG_FETCH_TIMESTAMP);
            PlayerPrefs.Save();
        }

        private bool ValidatePendingConfigs()
        {
            return _pendingConfigs.configs.Validate();
        }
    }
}
