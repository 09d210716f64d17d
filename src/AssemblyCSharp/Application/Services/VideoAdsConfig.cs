/*
 * Serializable video ad settings: the hour of day at which the daily caps reset, a device
 * blacklist that InitVideoAdsCommand passes to the service, and the unlock level, enabled flag,
 * daily cap and coin reward of the journal placement.
 */
using System;
using System.Collections.Generic;

namespace alsanor.switchcraft.application {
	[Serializable]
	public class VideoAdsConfig : IConfig {
		public int dailyRefreshTimeHour = 2;

		[Serializable]
		public class VideoAdPlacementConfig {
			public int unlockLevel;
			public bool isEnabled = true;
			public int dailyCap = 5;
			public int rewardAmount = 20;
		}

		public List<string> deviceBlacklist = new List<string>();

		public VideoAdPlacementConfig journal = new VideoAdPlacementConfig();
	}
}
