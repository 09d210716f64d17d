/*
 * Contract of the video ad service: set up with a device list, refreshed, asked to show ads, and
 * its state read or signalled.
 */
namespace alsanor.switchcraft.application
{
	using System.Collections.Generic;
	using Alsanor.Signals;

	public interface IVideoAdsService {
		void Init(List<string> deviceBlacklist);
		void Refresh(bool shouldNotifyUserOnReward = false);
		void ShowAd();
		VideoAdsService.State GetState();
		Signal<VideoAdsService.State> VideoAdsStatusUpdatedSignal { get; }
	}
}
