/*
 * Root of the force-update scene. It survives later scene loads, unloads the Loading scene if that
 * scene is present, and wires its button to open the update URL that the general config lists for
 * the current environment.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class ForceUpdateRoot : SceneRoot
    {
        public Button updateButton;

        protected override void HandleAwake()
        {
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            if(SceneManager.GetSceneByName("Loading").IsValid())
            {
                SceneManager.UnloadSceneAsync("Loading");
            }
        }

        private void Start()
        {
            updateButton.onClick.AddListener(HandleUpdateButton);
        }

        private void HandleUpdateButton()
        {
            AudioService.PlayButtonSound(updateButton.gameObject);

            // Services and config are fetched on each click through the holder rather than
            // injected, so the URL comes from whatever config is loaded at that moment.
            var applicationServicesHolder = ApplicationServicesHolder.FindInstance();
            IConfigService configService = applicationServicesHolder.ConfigService;
            var generalConfig = configService.GetConfig<GeneralConfig>();
            UpdateURLs updateURLs = generalConfig.updateURLs;
            var updateUrl = updateURLs.GetURL(SbsEnvironment.CurrentEnvironment);
            SBDebug.AddBreadcrumb("Opening force update url: "+ updateUrl);
            Application.OpenURL(updateUrl);
        }
    }
}
