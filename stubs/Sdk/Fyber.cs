// Stand-in for the Fyber SDK for Unity (FyberPlugin), the rewarded video ad network. There are no ads here: a
// request answers AdNotAvailable on a later frame, unless a test sets Fyber.adsAvailable; then it answers with an
// ad, which plays to its end when started.
using System;
using System.Collections;
using Alsanor.Coroutines;

namespace FyberPlugin
{
    public enum AdFormat { OFFER_WALL, REWARDED_VIDEO, INTERSTITIAL, BANNER }

    public enum AdStatus { OK, Error }

    public class Fyber
    {
        /// <summary>For tests: whether the ad network has a rewarded video to give. Off by default.</summary>
        public static bool adsAvailable;

        internal static Settings settings;

        public static Fyber With(string appId) => new Fyber();

        public Fyber WithUserId(string userId) => this;

        public Fyber WithSecurityToken(string securityToken) => this;

        public Settings Start() => settings = new Settings();

        /// <summary>Runs the action on a later frame, as the SDK's answers come from the native side.</summary>
        internal static void Later(Action action) => Coroutines.Start(NextFrame(action));

        static IEnumerator NextFrame(Action action)
        {
            yield return null;
            action();
        }
    }

    public class Settings
    {
        internal Settings() { }

        public Settings NotifyUserOnReward(bool shouldNotifyUserOnReward) => this;

        public Settings NotifyUserOnCompletion(bool shouldNotifyUserOnCompletion) => this;
    }

    public static class FyberCallback
    {
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;
        public static event Action<string> NativeError;

        internal static void OnAdAvailable(Ad ad) => AdAvailable?.Invoke(ad);
        internal static void OnAdNotAvailable(AdFormat format) => AdNotAvailable?.Invoke(format);
        internal static void OnRequestFail(RequestError error) => RequestFail?.Invoke(error);
        internal static void OnAdStarted(Ad ad) => AdStarted?.Invoke(ad);
        internal static void OnAdFinished(AdResult result) => AdFinished?.Invoke(result);
    }

    public class Ad
    {
        bool started;

        public AdFormat AdFormat { get; }

        internal Ad(AdFormat format) { AdFormat = format; }

        /// <summary>Plays the ad: it starts, and the viewer watches it to the end.</summary>
        public void Start()
        {
            if (started) return;
            started = true;
            Fyber.Later(() =>
            {
                FyberCallback.OnAdStarted(this);
                FyberCallback.OnAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_FINISHED"));
            });
        }
    }

    public class AdResult
    {
        public AdFormat AdFormat { get; }
        public AdStatus Status { get; }
        public string Message { get; }

        internal AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }
    }

    public class RequestError
    {
        public string Description { get; }
        internal RequestError(string description) { Description = description; }
    }

    public class VirtualCurrencyRequester
    {
        public static VirtualCurrencyRequester Create() => new VirtualCurrencyRequester();

        public VirtualCurrencyRequester NotifyUserOnReward(bool shouldNotifyUserOnReward) => this;
    }

    public class RewardedVideoRequester
    {
        public static RewardedVideoRequester Create() => new RewardedVideoRequester();

        public RewardedVideoRequester NotifyUserOnCompletion(bool shouldNotifyUserOnCompletion) => this;

        public RewardedVideoRequester WithVirtualCurrencyRequester(VirtualCurrencyRequester requester) => this;

        public RewardedVideoRequester AddParameter(string key, string value) => this;

        public void Request()
        {
            bool started = Fyber.settings != null;
            Fyber.Later(() =>
            {
                if (!started) FyberCallback.OnRequestFail(new RequestError("Fyber SDK has not been started"));
                else if (Fyber.adsAvailable) FyberCallback.OnAdAvailable(new Ad(AdFormat.REWARDED_VIDEO));
                else FyberCallback.OnAdNotAvailable(AdFormat.REWARDED_VIDEO);
            });
        }
    }
}
