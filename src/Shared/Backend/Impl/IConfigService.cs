/*
 * Contract for a config service: setup, fetch state and time, switching to pending configs, and
 * lookup by type.
 */
using System;

namespace alsanor.switchcraft.application
{
    public interface IConfigService
    {
        T GetConfig<T>() where T : IConfig;
        void Init();
        bool IsFetching();
        bool IsSetup();
        void SwitchToPendingConfigs();
        void FetchConfigs();
        DateTime TimeOfLastSuccessfulFetch();
    }
}
