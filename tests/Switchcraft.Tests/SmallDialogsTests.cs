using alsanor.switchcraft.application;
using alsanor.switchcraft;
using Switchcraft.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>H9: the hub's small dialogs: the age/gender survey, beta info, copyright, feedback and quit.</summary>
    public class SmallDialogsTests : HubPlayer
    {
        [Fact]
        public void AfterItsLevelTheSurveyAsksOnceSavesTheAnswersAndThanks()
        {
            Save(Progress(stars: 0, spent: 11));
            Program.Start(SceneTable.Launcher);

            Tap("genderToggles[1]", "ageGapToggles[2]", "submitButton");
            Run(1f);
            Assert.Contains("[AgeGenderSurveyThankYouRoot/closeButton]", Program.Show());
            Tap("AgeGenderSurveyThankYouRoot/closeButton");
            var progress = Saved();
            Assert.Equal(TrackingConstants.Template.Gender.Male, progress.gender);
            Assert.Equal(TrackingConstants.Template.AgeGap.FourtyFivePlus, progress.ageGap);

            Restart();
            Program.Start(SceneTable.Launcher);
            Assert.DoesNotContain("AgeGenderSurveyRoot", Program.Show());
        }

        [Fact]
        public void BetaInfoIsShownUntilReadCopyrightIsInTheSettingsAndFeedbackOpensTheFeedbackPage()
        {
            Save(Progress(stars: 0));
            Application.openedUrls.Clear();
            Program.Start(SceneTable.Launcher);

            Tap("HubUIRoot/betaInfoButton", "BetaInfoRoot/closeButton");
            Assert.DoesNotContain("betaInfoButton", Program.Show());
            Assert.Contains(UnlockableFeatures.BETA_INFO_CHECKED, Saved().featuresUnlocked);
            Tap("HubUIRoot/settingsButton", "copyrightAttributionButton");
            Assert.Contains("[CopyrightAttributionRoot/closeButton]", Program.Show());
            Tap("CopyrightAttributionRoot/closeButton", "HubSettingsRoot/closeButton");
            Tap("HubUIRoot/feedbackButton", "FeedbackDialogRoot/giveFeedbackButton");

            Assert.StartsWith("https://feedback.switchcraft.example/?user=", Assert.Single(Application.openedUrls));
        }

        [Fact]
        public void TheBackButtonInTheHubAsksBeforeQuitting()
        {
            Save(Progress(stars: 0));
            Application.quitRequested = false;
            Program.Start(SceneTable.Launcher);

            Back();
            Assert.Contains("[QuitDialogRoot/quitButton]", Program.Show());
            Back();
            Assert.DoesNotContain("QuitDialogRoot", Program.Show());
            Back();
            Tap("QuitDialogRoot/quitButton");

            Assert.True(Application.quitRequested);
            Application.quitRequested = false;
        }

        static void Back()
        {
            Inputs.PressKey(KeyCode.Escape);
            Run(0.02f);
            Inputs.ReleaseKey(KeyCode.Escape);
            Run(0.5f);
        }
    }
}
