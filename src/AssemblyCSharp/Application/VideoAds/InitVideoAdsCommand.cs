/*
 * Starts the video ad service with the configured device blacklist and then runs
 * RefreshVideoAdsCommand. Init is called first, so the service is set up before any offer is
 * requested.
 */
using System.Collections.Generic;
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class InitVideoAdsCommand : BaseCommand {
		[Inject] protected IVideoAdsService _videoAdsService;
		[Inject] protected IConfigService _configService;

		public void Execute() {
			List<string> deviceBlacklist = _configService.GetConfig<VideoAdsConfig>().deviceBlacklist;
			_videoAdsService.Init(deviceBlacklist);
			_commandFactory.Get<RefreshVideoAdsCommand>().Execute();
		}
	}
}
