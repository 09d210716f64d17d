using System.Linq;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A9: the settings dialog switches sound, music and the battery-friendly mode and renames the player;
    /// the next start keeps them.</summary>
    public class SettingsTests : Player
    {
        static Toggle Toggle(string name) => Object.FindObjectsOfType<Toggle>().Single(t => t.name == name);

        [Fact]
        public void SettingsAreKeptAndTheNewNameSaved()
        {
            App.Store(p => p.name = "Maya");
            Program.Start(SceneTable.Launcher);

            App.Tap("settingsButton");
            App.Tap("soundsToggle");
            App.Tap("musicToggle");
            App.Tap("batteryFriendlyModeToggle");
            App.Tap("playerNameInputPanel/inputField");
            TextEntry.Type("Alice");
            App.Tap("playerNameInputPanel/confirmationButton");

            Assert.DoesNotContain("HubSettingsRoot", Program.Show());
            Assert.Equal("Alice", App.Saved().name);

            Restart();
            Program.Start(SceneTable.Launcher);
            App.Tap("settingsButton");

            Assert.True(Toggle("soundsToggle").isOn);
            Assert.True(Toggle("musicToggle").isOn);
            Assert.True(Toggle("batteryFriendlyModeToggle").isOn);
            Assert.Equal(0, PlayerPrefs.GetInt("AUDIO_SOUND_ON", 1));
        }
    }
}
