/*
 * Adds one life and saves user data, but only while the stored amount is below the configured
 * livesMax. At or above the cap it changes nothing and does not save.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class AddLifeCappedCommand : BaseCommand
    {
        [Inject]
        protected UserDataModel _userDataModel;

        [Inject]
        protected IConfigService _configService;

        public void Execute()
        {
            Lives lives = _userDataModel.progress.lives;
            if (lives.amount < _configService.GetConfig<GeneralConfig>().livesMax)
            {
                lives.amount++;
                _commandFactory.Get<SaveUserDataCommand>().Execute();
            }
        }
    }
}
