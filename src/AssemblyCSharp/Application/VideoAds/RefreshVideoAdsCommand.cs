using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application {
	public class RefreshVideoAdsCommand : BaseCommand {
		
		[Inject] protected IConfigService _configService;
		[Inject] protected IVideoAdsService _videoAdsService;

		public void Execute() {
			if (_configService.GetConfig<VideoAdsConfig>().journal.isEnabled) {
				var currentState = _videoAdsService.GetState();
				
				// check we don't already have offers, if we are not refreshing them too. 
				if (currentState != VideoAdsService.State.OffersAvailable && currentState != VideoAdsService.State.RefreshingOffers) {
					_videoAdsService.Refresh(false);
				}
			}
		}
	}
}
