/*
 * Provides a button for sharing the current event stream that appears only in the staging
 * environment. It deactivates itself in Awake and is activated and wired up only on staging. A
 * click requests a share URL from the engine and logs it. A non-empty URL is passed to the native
 * share sheet, and the button is re-enabled when the request completes.
 */
using UnityEngine;
using UnityEngine.UI;
using PuzzleCore;
using Alsanor.Coroutines;
using Alsanor.NativeShare;

namespace alsanor.switchcraft.gameplay
{
    public class ShareEventStreamButton : MonoBehaviour
    {
        public Button button;

        void Awake()
        {
            gameObject.SetActive(false);
            if (SbsEnvironment.CurrentEnvironment == SbsEnvironment.Environment.STAGING)
            {
                ShowButton();
            }
        }

        void ShowButton()
        {
            gameObject.SetActive(true);
            button.AddClickListener(HandleButton);
        }

        void HandleButton()
        {
            // Disabling the button until OnComplete stops a second tap from starting another share
            // request while one is running.
            button.interactable = false;
            Coroutines.Start(
                PuzzleCore.Engine.instance.ShareCurrentStream().ContinueWith((url) => 
                {
                    Debug.Log(url);
                    if (!string.IsNullOrEmpty(url))
                    {
                        NativeShareService shareService = new NativeShareService();
                        shareService.Share(url, null, url, "Sharing " + name);
                    }
                    return url;
                }).OnComplete((url) => 
                {
                    button.interactable = true;
                }));
        }
    }
}
