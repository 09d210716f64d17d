/*
 * Implements the end-of-content modal. Two of its buttons call Dismiss, and the third records a
 * tracking event, calls Dismiss, then opens a feedback web page built from a configured format
 * string and the signed-in user's id. Opening the dialog also records an event, and both events
 * carry the same "param" tag from an overridable method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Services.SBS;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.application;
using alsanor.spiritbubbles.foundation;
using alsanor.switchcraft.application;


namespace alsanor.switchcraft.hub
{
  public class EndOfContentDialogRoot : AnimatedModalSceneRoot
  {
    public Button closeButton;
    public Button laterButton;
    public Button giveFeedbackButton;
    
    [Inject]
    protected IConfigService _configService;

    [Inject]
    protected ITrackingService _trackingService;


    public override void OnPostConstruct()
    {
      base.OnPostConstruct();
      closeButton.AddClickListener(Dismiss);
      laterButton.AddClickListener(Dismiss);
      giveFeedbackButton.AddClickListener(HandleGiveFeedback);

      //Tracking
      Dictionary<string, object> Properties = new Dictionary<string, object>();
      Properties["param"] = GetTypeForTracking();
      _trackingService.TrackGenericEvent("open_feedback", Properties);
    }

    private void HandleGiveFeedback()
    {
      //Tracking
      Dictionary<string, object> Properties = new Dictionary<string, object>();
      Properties["param"] = GetTypeForTracking();
      _trackingService.TrackGenericEvent("send_feedback", Properties);

      // Dismiss runs before the address is built, so a failure below still leaves the dialog
      // dismissed.
      Dismiss();
      
      try
      {
        string feedbackUrlFormat = GetFeedbackURLFormat();
        string userContext = Authentication.GetUserContext().user_id;
        // The user id replaces the format's {0} placeholder, so "form?u={0}" with id "42" gives
        // "form?u=42".
        string url = string.Format( feedbackUrlFormat, userContext );
        Application.OpenURL(url);
      }
      catch ( Exception e )
      {
        // Exceptions from the config lookup, the user context or opening the URL are logged here
        // rather than thrown.
        SBDebug.LogError("Failed opening feedback URL", e.ToString());
      }
    }

    protected virtual string GetFeedbackURLFormat()
    {
      return _configService.GetConfig<GeneralConfig>().feedbackUrlEndOfContent;
    }

    protected virtual string GetTypeForTracking()
    {
      return "end_of_content";
    }
  }
}
