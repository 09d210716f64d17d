namespace alsanor.switchcraft.application
{
    using System.Diagnostics;

    using alsanor.spiritbubbles;
    using alsanor.spiritbubbles.application;
    using alsanor.spiritbubbles.foundation;

    using Alsanor.Services.SBS;

    public class ResetUserCommand : BaseCommand
    {
        [Inject]
        protected ILocalUserDataService _localUserDataService;

        [Inject]
        protected IUserSettingsService _userSettingsService;

        //Only call this from a service when debugging! e.g. on the singled out debug screen
        //Restarts the app completely after reset!
        [Conditional("CI")]
        public void CI_Execute()
        {
            _localUserDataService.CI_Reset();
            _userSettingsService.CI_Reset();
            Authentication.Logout();
            ApplicationRestarter.Run();
        }
    }
}
