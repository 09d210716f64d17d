/*
 * A rate-me modal. Opening it sends an open_feedback tracking event, and the no button only
 * dismisses. The rating button dismisses, sends send_feedback, and then opens the URL taken from
 * GeneralConfig's updateURLs for the current environment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;
using TMPro;
using alsanor.switchcraft.application;
using System;

namespace alsanor.switchcraft.hub
{
    public class RateMeDialogRoot : AnimatedModalSceneRoot
    {
        public Button noButton;
        public Button giveRatingButton;

        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected ITrackingService _trackingService;

        private const string TYPE_FOR_TRACKING = "rate_me";
        
        public RateMeDialogRoot() : base() { }

        public override void OnPostConstruct()
        {
            base.OnPostConstruct();

            noButton.AddClickListener(() => Dismiss());
            giveRatingButton.AddClickListener(HandleGiveRating);

            // Both tracking events carry the same single "param" entry, and the rate_me value
            // marks which feedback prompt they came from.
            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "param", TYPE_FOR_TRACKING }
            };
            
            _trackingService.TrackGenericEvent("open_feedback", param);

        }
        private void HandleGiveRating()
        {
            Dismiss();

            Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "param", TYPE_FOR_TRACKING }
            };
            
            _trackingService.TrackGenericEvent("send_feedback", param);

            // Any exception from reading the config, picking the URL or opening it is logged and
            // swallowed. By then the dialog has already been dismissed.
            try
            {
                var config = _configService.GetConfig<GeneralConfig>();
                var url = config.updateURLs.GetURL(SbsEnvironment.CurrentEnvironment);
                Application.OpenURL(url);
            }
            catch (Exception e)
            {
                SBDebug.LogError("Failed opening rating URL", e.ToString());
            }
            
        }
        
    }

}
