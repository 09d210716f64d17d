/*
 * Serializable general game settings, reached through SBSConfigsHolder.general or
 * SBSConfigsHolder.GetConfig<GeneralConfig>. The field initializers are the defaults for the
 * update version thresholds and links, the coin economy, lives and their prices, the feedback
 * links, the level numbers that trigger prompts, and the notifications section.
 */
using System;

namespace alsanor.switchcraft.application {
	[Serializable]
	public class GeneralConfig : IConfig {
		public string latestVersionForSoftUpdate = "0.0.0";
		public string forceUpdateTo = "0.0.0";
		public UpdateURLs updateURLs = new UpdateURLs();

		public int startCoins = 3500;

		public int levelCoinRewardNormal = 50;
		public int levelCoinRewardHardExtra = 50;

		public int drawSymbolMaxRetriesToSkip = 3;

		public int livesMax = 5;
		public int livesIncrementTimeSeconds = 1800;
		public int livesRefillPrice = 900;
		public int extraMovesPrice = 500;

		public string feedbackUrlNormal = string.Empty;
		public string feedbackUrlEndOfContent = string.Empty;

		public int showRateMeAfterLevel = 10;
		public int showAgeGenderSurveyAfterLevel = 11;

		public NotificationsConfig notificationsConfig = new NotificationsConfig();
	}
}
