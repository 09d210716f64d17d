/*
 * Drives the hub's decoration slot with taps and checks three things: the screen dump, the saved
 * story progress and the tracking events. The first test starts with two plants unlocked and none
 * chosen. It picks lavender and expects the slot image to show, the choice to be saved and the
 * 'new' flag to be cleared. The second test starts with lavender already chosen and taps it again
 * to clear the choice. Both tests take the slot component once after launch and check it again
 * after the done button.
 */
using System.Linq;
using alsanor.switchcraft.hub;
using Alsanor.Services.Tracking;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The hub's decoration slot, where the player chooses among the decorations the story unlocked.</summary>
    public class DecorationTests : Player
    {
        [Fact]
        public void ThePlayerChoosesAnUnlockedDecorationForTheSlotAndTheHubShowsIt()
        {
            // Tracking.events is read through the type, so it is shared by every launch in the
            // process. Recording its length here lets the later check skip every event logged
            // before this launch.
            int tracked = Tracking.events.Count;
            Launch(Alice(change: p => { p.storyProgress.AddDecoration("plant_lavender"); p.storyProgress.AddDecoration("plant_cactus"); }));
            var slot = Object.FindObjectOfType<DecorationSlot>();
            Assert.False(slot.decorationImage.gameObject.activeSelf);

            Tap("DecorationSlot/button");
            // Counting dump lines that hold the preview button's path gives one line per unlocked
            // decoration. Two were added, so the count is two.
            Assert.Equal(2, Program.Show().Split('\n').Count(l => l.Contains("[selectionPreviewPrefab(Clone)/button]")));
            Tap("selectionPreviewPrefab(Clone)/button");
            Assert.Contains("triviaLabel: Lavender calms the mind and keeps nightmares away.", Program.Show());
            Tap("doneButton");

            Assert.True(slot.decorationImage.gameObject.activeSelf);
            var preference = Saved().storyProgress.GetDecorationPreference("plant");
            Assert.Equal("plant_lavender", preference.selectedDecorationId);
            Assert.False(preference.hasNewDecorations);
            // Only 'deco' events logged after launch count. Opening the slot while it has new
            // decorations logs 'tap_new', and choosing logs 'select', in that order.
            var actions = Tracking.events.Skip(tracked).Where(e => e.call == "deco").Select(e => e.parameters["action"]);
            Assert.Equal(new object[] { "tap_new", "select" }, actions);
        }
    
        [Fact]
        public void TappingTheChosenDecorationAgainTakesItAwayAndTheSlotAsksForOne()
        {
            Launch(Alice(change: p =>
            {
                p.storyProgress.AddDecoration("plant_lavender");
                // Setting the preference in the change callback makes the launch start with
                // lavender chosen. That is why the slot shows its image and hides its button image
                // before any tap.
                p.storyProgress.GetDecorationPreference("plant").selectedDecorationId = "plant_lavender";
            }));
            var slot = Object.FindObjectOfType<DecorationSlot>();
            Assert.True(slot.decorationImage.gameObject.activeSelf);
            Assert.False(slot.buttonImage.enabled);

            Tap("DecorationSlot/button");
            Assert.Contains("triviaLabel: Lavender calms the mind", Program.Show());
            // Tapping the preview that is already chosen deselects it, so the trivia label leaves
            // the screen.
            Tap("selectionPreviewPrefab(Clone)/button");
            Assert.DoesNotContain("triviaLabel:", Program.Show());
            Tap("doneButton");

            Assert.False(slot.decorationImage.gameObject.activeSelf);
            Assert.True(slot.buttonImage.enabled);
            // A cleared choice is saved as an empty string, not as null.
            Assert.Equal("", Saved().storyProgress.GetDecorationPreference("plant").selectedDecorationId);
        }
    }
}
