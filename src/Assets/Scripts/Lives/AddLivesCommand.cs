/*
 * Adds any non-negative number of lives with no upper cap, then saves. Zero still triggers a save.
 * A negative amount is logged as an error and returns before any change or save.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class AddLivesCommand : BaseCommand
    {
        [Inject]
        protected UserDataModel _userDataModel;

        public void Execute(int amount)
        {
            if (amount < 0)
            {
                SBDebug.LogError("AddLivesCommand should not reduce lives");
                return;
            }

            _userDataModel.progress.lives.amount += amount;
            _commandFactory.Get<SaveUserDataCommand>().Execute();
        }
    }
}
