/*
 * Keeps the GameObject that holds these service references alive across scene loads, by calling
 * DontDestroyOnLoad in Awake.
 */
using alsanor.switchcraft.application;
using UnityEngine;

namespace alsanor.switchcraft {
	public class DontEverDestroyServices : MonoBehaviour {

		public TrackingService trackingService;
		public FacebookService facebookService;
		public AdjustService adjustService;
		public FrameRateService frameRateService;
		public VideoAdsService videoAdsService;

		private void Awake() {
			DontDestroyOnLoad(gameObject);
		}
	}
}
