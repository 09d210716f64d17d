/*
 * Async command that compares the installed version with the general config's forceUpdateTo
 * version. When the installed version is lower, it opens the ForceUpdate scene additively and then
 * yields forever, so the command never completes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class CheckForForceUpdateCommand : AsyncCommand
    {
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected ITrackingService _trackingService;

        protected override IEnumerator Run()
        {
            GeneralConfig generalConfig = _configService.GetConfig<GeneralConfig>();
            Versioning.Version version = Versioning.Version.Load();
            Versioning.Version forceUpdateVersion = Versioning.Version.GetVersionFromString(generalConfig.forceUpdateTo);
            if (version.IsLowerThan(forceUpdateVersion))
            {
                SBDebug.AddBreadcrumb("Force Update");
                // In the CI environment the blocking scene is skipped and execution falls through
                // to the warning, so the command finishes.
                if (SbsEnvironment.CurrentEnvironment != SbsEnvironment.Environment.CI)
                {
                    SceneManager.LoadScene("ForceUpdate", LoadSceneMode.Additive);
                    while (true)
                    {
                        yield return null;
                    }
                }
                Debug.LogWarning("WOULD SHOW FORCE UPDATE");
            }
        }
    }
}
