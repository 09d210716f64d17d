/*
 * A controller implementing IUpdatable registers on construction, becoming active from the next
 * UpdateManager.Update, then gets injected; TestFixture and Feature inherit this.
 */
namespace PuzzleCore
{
    public class Controller
    {
        public Controller()
        {
            IUpdatable updatable = this as IUpdatable;
            if(updatable != null)
            {
                UpdateManager.AddUpdatable(updatable);
            }

            Injector.Inject(this);
        }
    }

    public class TestFixture : Controller
    {
    }

    public class Feature : Controller
    {
    }
}
