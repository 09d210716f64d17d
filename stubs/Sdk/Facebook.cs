// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB start-up and app activation, the settings asset,
// and the types the SDK fragments in src/Facebook use. Nothing reaches Facebook: the app id the game starts
// with and the app activations are kept here.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static string AppId { get; private set; }

        /// <summary>How often the game reported the app as activated (an app event Facebook would receive).</summary>
        public static int appActivations;

        public static void Init(string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false,
            bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            AppId = appId;
            IsInitialized = true;
            // Calls onInitComplete at once, inside Init; the Facebook SDK initializes
            // asynchronously and calls it later.
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => appActivations++;
    }

    /// <summary>The SDK's settings asset (Resources/FacebookSettings); without one, the SDK's defaults.</summary>
    public sealed class FacebookSettings : ScriptableObject
    {
        [SerializeField] List<string> appIds = new List<string> { "0" };
        [SerializeField] int selectedAppIndex;

        public static string AppId
        {
            get
            {
                var settings = Resources.Load<FacebookSettings>("FacebookSettings");
                if (settings == null) settings = CreateInstance<FacebookSettings>();
                return settings.appIds[settings.selectedAppIndex];
            }
        }
    }

    public class AccessToken { }

    internal interface IFacebookCallbackHandler { }
}
