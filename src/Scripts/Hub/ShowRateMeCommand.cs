/*
 * An async command that shows the rate-me dialog at most once, as recorded in LocalHistory. It
 * only shows when the current story level is greater than showRateMeAfterLevel and the Gameplay
 * context is loaded.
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
    public class ShowRateMeCommand : AsyncCommand
    {
        [Inject]
        protected IConfigService _configService;
        
        [Inject]
        protected UserDataModel _userDataModel;
        
        [Inject]
        protected ApplicationContext _applicationContext;
        
        public ShowRateMeCommand() : base() { }

        protected override IEnumerator Run()
        {
            int rateAfterLevel = _configService.GetConfig<GeneralConfig>().showRateMeAfterLevel;
            
            if (!LocalHistory.Instance.hasSeenRateMeDialog && _userDataModel.progress.storyProgress.GetCurrentLevel() > rateAfterLevel && _applicationContext.IsContextLoaded("Gameplay"))
            {
                // The flag is saved before the dialog opens, so the dialog is not offered again
                // even if the player leaves it unfinished.
                LocalHistory.Instance.hasSeenRateMeDialog = true;
                LocalHistory.Save();
                yield return _commandFactory.Get<ShowModalDialogCommand<RateMeDialogRoot>>().ExecuteAsync();
            }
        }

    }

}
