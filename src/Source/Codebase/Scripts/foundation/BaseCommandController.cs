/*
 * A controller that also gets the command factory injected.
 */
namespace alsanor.spiritbubbles.foundation
{
    public abstract class BaseCommandController : BaseController
    {
        [Inject]
        protected CommandFactory _commandFactory;
    }
}
