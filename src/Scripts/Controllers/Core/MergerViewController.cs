/*
 * Gives this partial class a shortcut to the hit animation settings in the injected configuration.
 */
namespace PuzzleCore
{
    using UnityEngine;

    public partial class MergerViewController : Controller
	{
		[Inject] private Configuration configuration;

		private HitAnimationConfig hitAnimationConfig
        {
            get { return configuration.core.animations.hit; }
        }
	}
}
