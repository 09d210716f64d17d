/*
 * Turns ad tracking data into an event property dictionary with short keys and passes it to the
 * tracking service. A null argument sends no event.
 */
using System;
using System.Collections.Generic;
using alsanor.switchcraft.application;

namespace alsanor.spiritbubbles.application {
	/// <summary>
	/// A plain data record that ShowVideoAdCommand.Track fills for each start, end, fail or cancel
	/// event.
	/// </summary>
	public class VideoAdTrackingData {
		public int adTime;
		public string origin;
		public string provider;
		public string userAction;
		public int netCoins;
	}

	public class TrackVideoAdCommand : foundation.BaseCommand {
		[Inject] protected ITrackingService _trackingService; 

		public void Execute(VideoAdTrackingData trackingData) {
			var eventProperties = new Dictionary<string, object>(StringComparer.Ordinal);
			if (trackingData != null) {
				eventProperties["adtime"] = trackingData.adTime;
				eventProperties["nc"] = trackingData.netCoins;
				eventProperties["orgn"] = trackingData.origin;
				eventProperties["provider"] = trackingData.provider;
				eventProperties["user_action"] = trackingData.userAction;

				_trackingService.TrackVideoAd(eventProperties);
			}
		}
	}
}
