/*
 * Tracking calls are checked through the static recorders of the tracking service, the Adjust SDK
 * and the Facebook SDK. The recorders are reset first so this test's launch is the only one
 * counted. Pausing and resuming the player loop must add a session end followed by a session
 * start. A second start on the same saved install sends no funnel events.
 */
using System.Linq;
using Alsanor.Services.Tracking;
using com.adjust.sdk;
using Facebook.Unity;
using Switchcraft.Host;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The start tracks the funnel once per install and starts Adjust and Facebook; sessions end and start
    /// as the player leaves and comes back, with the game's parameters.</summary>
    public class TrackingTests : Player
    {
        [Fact]
        public void TheFunnelIsTrackedOncePerInstallAndSessionsCarryTheGamesParameters()
        {
            // The recorders are static, so they are cleared and the current activation count is
            // kept as a baseline.
            Tracking.events.Clear();
            Adjust.config = null;
            int activations = FB.appActivations;
            Launch(Alice(coins: 1234));

            // The first launch tracks exactly these two funnel steps, in this order.
            Assert.Equal(new object[] { "loading_0", "loading_100" }, Tracking.events.Where(e => e.call == "funnel").Select(e => e.parameters["step_description"]));
            Assert.Equal("YOUR_FACEBOOK_APP_ID_PRODUCTION", FB.AppId);
            Assert.Equal(activations + 1, FB.appActivations);
            Assert.Equal(AdjustEnvironment.Production, Adjust.config.environment);
            Assert.Equal(Alsanor.Core.DeviceInfo.DeviceId.uniqueIdentifier, Adjust.sessionCallbackParameters["mid"]);

            // A pause and an unpause count as leaving the app and coming back, so the last two
            // events are the session end and the new start.
            PlayerLoop.Pause(true);
            PlayerLoop.Pause(false);

            var end = Tracking.events[Tracking.events.Count - 2];
            var start = Tracking.events.Last();
            Assert.Equal("session_end", end.call);
            Assert.True(end.parameters.ContainsKey("duration"));
            Assert.Equal("session_start", start.call);
            // The new session reports the player's 1234 coins and that the hub is open.
            Assert.Equal(1234, start.parameters["hac"]);
            Assert.Equal("Hub", start.parameters["ctx"]);
            Assert.Equal("Release", start.parameters["environment"]);

            Restart();
            Tracking.events.Clear();
            Program.Start(SceneTable.Launcher);

            // The second launch of the same install tracks no funnel step.
            Assert.DoesNotContain(Tracking.events, e => e.call == "funnel");
        }
    }
}
