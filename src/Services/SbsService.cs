/*
 * Static wrapper around the backend SDK. Init registers the current environment and the loaded
 * version, IsAuthenticated checks for a user ID, and AuthenticateSBS starts a retrying
 * authentication coroutine. On completion, the device and user IDs are pushed to the error service
 * and to the tracking user ID.
 */
using System;

using Alsanor.Coroutines;
using Alsanor.Services.SBS;
using Alsanor.Services.Tracking;

namespace alsanor.spiritbubbles
{
    public static class SbsService
    {
        const int MAX_RETRIES = 22;

        public static bool IsAuthenticated()
        {
            return Authentication.GetUserContext().user_id != null;
        }

        public static void Init()
        {
            var version = Versioning.Version.Load().ToString();
            Alsanor.Services.SBS.SBS.Init(SbsEnvironment.CurrentId, version);
        }

        public static void AuthenticateSBS()
        {
            // Returns early once a user ID exists, so no further authentication coroutine is
            // started.
            if (IsAuthenticated()) return;

            Coroutines.Start(
                Alsanor.Services.SBS.Authentication.Authenticate(MAX_RETRIES).ContinueWith(result =>
                    {
                        var userContext = Alsanor.Services.SBS.Authentication.GetUserContext();
                        switchcraft.ErrorService.Instance.UpdateSbsInfo(userContext.device_id, userContext.user_id);
                        Tracking.sbsUserId = userContext.user_id;
                    }
                ).Catch(error => { }));
        }
    }
}
