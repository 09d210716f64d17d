/*
 * Checks that the settings dialog's choices outlive a restart and that a renamed player is saved.
 * A round's pause dialog should drive the actual audio sources. The music is found as the one
 * looping AudioSource. Sound effects are found as the one-shot clips recorded on the non-looping
 * source.
 */
using System.Linq;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The settings dialog switches sound, music and the battery-friendly mode and renames the player;
    /// the next start keeps them.</summary>
    public class SettingsTests : RoundPlayer
    {
        /// <summary>
        /// Single throws unless exactly one toggle carries that name, so a duplicate or missing
        /// toggle fails the test.
        /// </summary>
        static Toggle Toggle(string name) => Object.FindObjectsOfType<Toggle>().Single(t => t.name == name);

        [Fact]
        public void SettingsAreKeptAndTheNewNameSaved()
        {
            Launch(Alice(change: p => p.name = "Maya"));

            // Each toggle is tapped once, flipping it from its launch value.
            Tap("settingsButton", "soundsToggle", "musicToggle", "batteryFriendlyModeToggle", "playerNameInputPanel/inputField");
            TextEntry.Type("Alice");
            Tap("playerNameInputPanel/confirmationButton");

            Assert.DoesNotContain("HubSettingsRoot", Program.Show());
            Assert.Equal("Alice", Saved().name);

            // Restart and a fresh launcher start read everything back from what was stored.
            Restart();
            Program.Start(SceneTable.Launcher);
            Tap("settingsButton");

            Assert.True(Toggle("soundsToggle").isOn);
            Assert.True(Toggle("musicToggle").isOn);
            Assert.True(Toggle("batteryFriendlyModeToggle").isOn);
            // The sound toggle reads on while the stored flag is 0. The default of 1 means the key
            // must actually have been written.
            Assert.Equal(0, PlayerPrefs.GetInt("AUDIO_SOUND_ON", 1));
        }

        /// <summary>A round's music loops on the game's audio source; the pause dialog's switches stop and start it
        /// and silence the buttons.</summary>
        [Fact]
        public void TheRoundsMusicAndSoundsFollowThePauseDialogsSwitches()
        {
            PlayLevel(1);
            CloseTutorial();
            var audio = Object.FindObjectsOfType<AudioSource>();
            var music = audio.Single(s => s.loop);
            var sounds = audio.Single(s => !s.loop).oneShots;
            Assert.True(music.isPlaying);
            Assert.Equal("mainTheme", music.clip.name);

            Tap("GameplayRoot/pauseButton", "GameplayPauseDialogRoot/musicToggle");
            Assert.False(music.isPlaying);
            // The tap that stops the music still plays its click, because sounds were still on.
            Assert.Equal("button_default", sounds.Last().name);
            Tap("GameplayPauseDialogRoot/musicToggle", "GameplayPauseDialogRoot/soundsToggle");
            Assert.True(music.isPlaying);
            int played = sounds.Count;
            Tap("GameplayPauseDialogRoot/resumeButton");

            // With sounds switched off, the resume tap adds no one-shot clip.
            Assert.Equal(played, sounds.Count);
        }
    }
}
