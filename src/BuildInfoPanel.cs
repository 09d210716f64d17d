/*
 * Unity panel that writes the build number and the backend user ID into two text labels when
 * LoadAndShowVersionAndUserID is called. Each lookup has its own try block, so a failure blanks
 * only its own label and nothing is thrown to the caller.
 */
using TMPro;
using UnityEngine;

using Alsanor.Services.SBS;

using Versioning;

namespace alsanor.switchcraft
{
    public class BuildInfoPanel : MonoBehaviour
    {
        public TextMeshProUGUI SBSUserIDLabel;
        public TextMeshProUGUI VersionNumber;

        public void LoadAndShowVersionAndUserID()
        {
            // version info
            try
            {
                var buildInfo = BuildInfo.Load();
                VersionNumber.text = string.Format("Version: {0}", buildInfo.GetBuildNumberString());
            }
            catch
            {
                VersionNumber.text = string.Empty;
            }

            // SBS user-id
            try
            {
                // A null user_id still formats, giving "User ID: " with nothing after it. A null
                // user context throws and is caught below.
                SBSUserIDLabel.text = string.Format("User ID: {0}", Authentication.GetUserContext().user_id);
            }
            catch
            {
                SBSUserIDLabel.text = string.Empty;
            }
        }
    }
}
