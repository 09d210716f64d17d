/*
 * Deserializes the bundled config JSON once in Init and serves it from then on. Fetching and
 * switching do nothing, IsSetup is always true and IsFetching always false.
 */
using Alsanor.Services.ConfigServiceV2;
using alsanor.spiritbubbles;
using Alsanor.Foundation.Json;
using System;

namespace alsanor.switchcraft.application
{
    public class MockConfigService : IConfigService
    {
        private SBSConfigsHolder _bundledConfigs;

        public T GetConfig<T>() where T : IConfig
        {
            return _bundledConfigs.GetConfig<T>();
        }

        public void Init()
        {
            BundledSource bs = new BundledSource();
            string configJSON = bs.Read().json;
            _bundledConfigs = JSON.Deserialize<SBSConfigsHolder>(configJSON);
        }

        public bool IsFetching()
        {
            return false;
        }

        public bool IsSetup()
        {
            return true;
        }

        public void SwitchToPendingConfigs()
        {
        }

        public void FetchConfigs()
        {
        }

        /// <summary>
        /// The default DateTime equals MinValue, so staleness checks treat the configs as never
        /// fetched.
        /// </summary>
        public DateTime TimeOfLastSuccessfulFetch()
        {
            return default(DateTime);
        }
    }
}
