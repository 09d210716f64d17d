using alsanor.switchcraft.application;
using alsanor.switchcraft;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The hub's small dialogs: the age/gender survey, beta info, copyright, feedback and quit.</summary>
    public class SmallDialogsTests : Player
    {
        [Fact]
        public void AfterItsLevelTheSurveyAsksOnceSavesTheAnswersAndThanks()
        {
            // Level 12 with no stars is what brings up the survey when the hub opens.
            Launch(Alice(level: 12, stars: 0));

            Tap("genderToggles[1]", "ageGapToggles[2]", "submitButton");
            Run(1f);
            Assert.Contains("[AgeGenderSurveyThankYouRoot/closeButton]", Program.Show());
            Tap("AgeGenderSurveyThankYouRoot/closeButton");
            var progress = Saved();
            // Toggle index 1 of the genders and index 2 of the age gaps are saved as these values.
            Assert.Equal(TrackingConstants.Template.Gender.Male, progress.gender);
            Assert.Equal(TrackingConstants.Template.AgeGap.FourtyFivePlus, progress.ageGap);

            Restart();
            Program.Start(SceneTable.Launcher);
            // After a restart, the survey is not asked again.
            Assert.DoesNotContain("AgeGenderSurveyRoot", Program.Show());
        }

        [Fact]
        public void BetaInfoIsShownUntilReadCopyrightIsInTheSettingsAndFeedbackOpensTheFeedbackPage()
        {
            // The list of opened URLs is static, so it is cleared first to let the final check
            // count only this test's URL.
            Application.openedUrls.Clear();
            Launch(Alice());

            Tap("HubUIRoot/betaInfoButton", "BetaInfoRoot/closeButton");
            Assert.DoesNotContain("betaInfoButton", Program.Show());
            Assert.Contains(UnlockableFeatures.BETA_INFO_CHECKED, Saved().featuresUnlocked);
            Tap("HubUIRoot/settingsButton", "copyrightAttributionButton");
            Assert.Contains("[CopyrightAttributionRoot/closeButton]", Program.Show());
            Tap("CopyrightAttributionRoot/closeButton", "HubSettingsRoot/closeButton");
            Tap("HubUIRoot/feedbackButton", "FeedbackDialogRoot/giveFeedbackButton");

            // Exactly one URL is opened, and it carries the player as a query parameter.
            Assert.StartsWith("https://feedback.switchcraft.example/?user=", Assert.Single(Application.openedUrls));
        }

        [Fact]
        public void TheBackButtonInTheHubAsksBeforeQuitting()
        {
            // The quit flag is static; it is cleared before and after so other tests see it unset.
            Application.quitRequested = false;
            Launch(Alice());

            // The first Back opens the quit dialog, the second closes it, and the third opens it
            // again for the quit tap.
            Back();
            Assert.Contains("[QuitDialogRoot/quitButton]", Program.Show());
            Back();
            Assert.DoesNotContain("QuitDialogRoot", Program.Show());
            Back();
            Tap("QuitDialogRoot/quitButton");

            Assert.True(Application.quitRequested);
            Application.quitRequested = false;
        }

        /// <summary>
        /// Holds Escape for 0.02 seconds of run time before releasing it, then waits half a second
        /// for the dialog to open or close.
        /// </summary>
        static void Back()
        {
            Inputs.PressKey(KeyCode.Escape);
            Run(0.02f);
            Inputs.ReleaseKey(KeyCode.Escape);
            Run(0.5f);
        }
    }
}
