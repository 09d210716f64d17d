/*
 * Gameplay dependency context. Its CreateControllers override supplies a list with one new
 * GameplayController, and construction passes the view and the optional parent to the base.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.gameplay
{
    public class GameplayContext : BaseControllerContext
    {
        public GameplayContext(ContextView contextView, Context parent = null) : base(contextView, parent)
        {
        }

        protected override List<BaseController> CreateControllers()
        {
            return new List<BaseController>
            {
                new GameplayController()
            };
        }
    }
}
