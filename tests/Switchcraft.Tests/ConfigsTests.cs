/*
 * Tests of config loading that write a cached config file, built from the bundled configs with
 * chosen changes, before the program starts from the launcher. They check that a complete cached
 * file overrides the bundled values and tags tracking with its A/B groups. They also check that a
 * file missing a section is deleted and the bundled values used, and that a forced update to a
 * newer version leaves only the update screen, whose button opens the store page.
 */
using System;
using System.IO;
using System.Linq;
using Alsanor.Services.ConfigServiceV2;
using Alsanor.Services.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The configs (bundled, or the ones last fetched with their A/B groups) and the force-update screen.</summary>
    public class ConfigsTests : Player
    {
        /// <summary>
        /// The cache file's name joins the production environment ID with version 1.0.0; Fetched
        /// writes it here, and the second test checks it is gone.
        /// </summary>
        static string CacheFile => Path.Combine(Application.persistentDataPath, "configs", SbsEnvironment.ID_PRODUCTION + "_1.0.0.json");

        /// <summary>Configs as an earlier fetch left them: the bundled ones, changed as given.</summary>
        internal static void Fetched(Action<JObject> change, string abTests = null)
        {
            var configs = JObject.Parse(Resources.Load<TextAsset>("Config/bundled_configs").text);
            change(configs);
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            // The file holds a ConfigData whose json field carries the configs as text and whose
            // abTests field carries the groups string, null when none is given.
            File.WriteAllText(CacheFile, JsonConvert.SerializeObject(new ConfigData { json = configs.ToString(), abTests = abTests }));
        }

        [Fact]
        public void TheConfigsLastFetchedWinOverTheBundledOnesAndTagTrackingWithTheirGroups()
        {
            Tracking.events.Clear();
            Fetched(c => { c["general"]["livesMax"] = 4; c["general"]["startCoins"] = 100; }, "lives_test:b");

            Program.Start(SceneTable.Launcher);

            var screen = Program.Show();
            Assert.Contains("livesPanel/amountLabel: 4", screen);
            Assert.Contains("coinsPanel/amountLabel: 100", screen);
            Assert.Equal("lives_test:b", Tracking.events.Last(e => e.call == "funnel").parameters["ab_groups"]);
        }

        [Fact]
        public void FetchedConfigsThatMissASectionAreDroppedForTheBundledOnes()
        {
            Fetched(c => { c["general"]["livesMax"] = 4; c.Remove("video_ads"); });

            Program.Start(SceneTable.Launcher);

            Assert.Contains("livesPanel/amountLabel: 5", Program.Show());
            Assert.False(File.Exists(CacheFile));
        }

        [Fact]
        public void AConfigAskingForANewerVersionShowsOnlyTheForceUpdateScreenWhoseButtonOpensTheStore()
        {
            Application.openedUrls.Clear();
            Fetched(c => c["general"]["forceUpdateTo"] = "1.1.0");

            Program.Start(SceneTable.Launcher);
            Program.Run(5);

            Assert.Equal("  [ForceUpdateRoot/updateButton]" + Environment.NewLine, Program.Show());
            Tap("updateButton");
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=net.example.switchcraft" }, Application.openedUrls);
        }
    }
}
