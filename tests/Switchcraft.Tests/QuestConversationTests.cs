/*
 * Conversations are driven by taps and typed text, and each test reads the screen, the audio
 * sources, the saved story progress and the tracking events.
 */
using System.Linq;
using alsanor.switchcraft;
using alsanor.switchcraft.application;
using alsanor.switchcraft.hub;
using Alsanor.Services.Tracking;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>A quest's conversation plays its steps, saves its results and is tracked.</summary>
    public class QuestConversationTests : Player
    {
        [Fact]
        public void TheIntroAsksTheNameShowsTheBellAndUnlocksTheJournal()
        {
            // Player does not clear tracking events, so the count taken here lets Skip look only
            // at this test's events.
            int tracked = Tracking.events.Count;
            Program.Start(SceneTable.Launcher);

            // The first two steps are read, then the name is typed and confirmed.
            Tap("continueButton", "continueButton");
            TextEntry.Type("Alice");
            Tap("confirmationButton");
            Assert.Contains("Welcome, Alice. Now, how do you wish to look?", Program.Show());
            // One tap on next moves from the first avatar to avatar2.
            Tap("continueButton", "avatarSelectionPanel/nextButton");
            Assert.Equal("avatar2", Object.FindObjectOfType<AvatarSelectionPanel>().avatarImage.sprite.name);
            Tap("avatarSelectionPanel/confirmButton");
            Assert.Contains("This bell has opened every school year for two hundred years.", Program.Show());
            Tap("continueButton");
            Assert.Contains("This is going to be an interesting year.", Program.Show());
            Run(1f);
            var audio = Object.FindObjectsOfType<AudioSource>();
            // The bell plays as a one-shot on the only non-looping source, while the looping
            // source plays the main theme.
            Assert.Contains(audio.Single(s => !s.loop).oneShots, clip => clip.name == "school_bell");
            Assert.Equal("mainTheme", audio.Single(s => s.loop && s.isPlaying).clip.name);
            Tap("continueButton");

            var progress = Saved();
            Assert.Equal("Alice", progress.name);
            Assert.True(progress.storyProgress.IsQuestComleted("01_00_Intro"));
            Assert.Contains(UnlockableFeatures.JOURNAL, progress.featuresUnlocked);
            Assert.Contains("[journalButton/button]", Program.Show());
            // The intro quest sends exactly two qst events: start, then end.
            var quest = Tracking.events.Skip(tracked).Where(e => e.call == "qst").Select(e => e.parameters["action"]).ToList();
            Assert.Equal(new object[] { "start", "end" }, quest);
        }
    
        [Fact]
        public void AChoiceSavesItsConsequenceAndOnlyStepsWhoseConditionsHoldAreShown()
        {
            // Each case lists the option's 0-based index, the consequence it saves, a line of its
            // branch, and a line of the other branch that must not appear.
            foreach (var (choice, index, consequence, shown, skipped) in new[]
            {
                ("Stand up to her.", 0, "crystal_confronted", "Wow, nobody ever talks back to Crystal!", "Don't let her get to you."),
                ("Walk away.", 1, "crystal_ignored", "Don't let her get to you.", "Wow, nobody ever talks back to Crystal!"),
            })
            {
                // Restart at the top of each case means the second choice starts from a fresh
                // save, not from the first choice's result.
                Restart();
                int tracked = Tracking.events.Count;
                // With level 3 and 1 star, Alice keeps 1 star and has spent 1.
                Launch(Alice(level: 3, stars: 1, questsDone: new[] { "01_01_FindYourPlanner" }));
                Tap("journalButton/button", "doQuestButton", "continueButton");
                // Option buttons are numbered from 1, hence index + 1.
                Tap("optionPanelPrefab(Clone)/button#" + (index + 1));
                var transcript = Program.Show();
                // Up to 100 continue taps, collecting each screen, so the transcript holds every
                // step that was shown.
                for (int i = 0; i < 100 && Program.Click("continueButton") == ""; i++)
                {
                    Run(0.5f);
                    transcript += Program.Show();
                }

                Assert.Contains(shown, transcript);
                Assert.DoesNotContain(skipped, transcript);
                Assert.Equal(new[] { consequence }, Saved().storyProgress.consequences);
                var tracking = Tracking.events.Skip(tracked).Single(e => e.call == "qst" && (string)e.parameters["action"] == "choice");
                // The tracked choice index is the 0-based one.
                Assert.Equal(index, tracking.parameters["ch_indx"]);
            }
        }

        [Fact]
        public void TheDiscussAllGateReturnsToTheChoiceUntilEveryOptionWasTried()
        {
            Launch(Alice(level: 3, stars: 0, questsDone: new[] { "01_01_FindYourPlanner", "01_02_ConfrontCrystal" }));
            Tap("journalButton/button", "doQuestButton", "continueButton");

            // After option 2 the conversation returns to the question, and the option already
            // tried, "About magic?", can no longer be chosen.
            Tap("optionPanelPrefab(Clone)/button#2", "continueButton");
            var screen = Program.Show();
            Assert.Contains("What should I ask?", screen);
            Assert.False(Object.FindObjectsOfType<ConversationOptionPanel>().Single(o => o.Option.line == "About magic?").button.interactable);
            // Once option 1 has been tried too, the gate lets the conversation go on.
            Tap("optionPanelPrefab(Clone)/button#1", "continueButton");
            Assert.Contains("Now you try: draw the banishing symbol!", Program.Show());
        }
    }
}
