/*
 * An async command that shows the age and gender survey at most once, as recorded in LocalHistory,
 * and only after the current story level passes the configured threshold. A submitted survey is
 * followed by a thank-you dialog.
 */
using System.Collections;
using Alsanor.Coroutines;
using alsanor.spiritbubbles;
using UnityEngine;
using alsanor.spiritbubbles.foundation;
using alsanor.spiritbubbles.application;
using alsanor.switchcraft.application;

namespace alsanor.switchcraft.hub
{
    public class ShowAgeGenderSurveyCommand : AsyncCommand
    {
        [Inject]
        protected IConfigService _configService;
        
        [Inject]
        protected UserDataModel _userDataModel;
        
        public ShowAgeGenderSurveyCommand() : base() { }

        protected override IEnumerator Run()
        {
            int showAgeGenderSurveyAfterLevel = _configService.GetConfig<GeneralConfig>().showAgeGenderSurveyAfterLevel;
            
            // The comparison is strict: with a threshold of 5, the survey can first appear at
            // level 6.
            if (!LocalHistory.Instance.hasSeenAgeGenderSurvey && _userDataModel.progress.storyProgress.GetCurrentLevel() > showAgeGenderSurveyAfterLevel)
            {
                // The seen flag is saved before the survey is shown, so a survey that is closed or
                // never finished still counts as seen.
                LocalHistory.Instance.hasSeenAgeGenderSurvey = true;
                LocalHistory.Save();
                var showAgeGenderSurvey = _commandFactory.Get<ShowModalDialogCommand<AgeGenderSurveyRoot, AgeGenderSurveyRoot.Result>>();
                yield return showAgeGenderSurvey.ExecuteAsync();

                if (showAgeGenderSurvey.UserAction == AgeGenderSurveyRoot.Result.Submit)
                {
                    yield return _commandFactory.Get<ShowModalDialogCommand<AgeGenderSurveyThankYouRoot>>().ExecuteAsync();
                }
            }
        }

    }

}
