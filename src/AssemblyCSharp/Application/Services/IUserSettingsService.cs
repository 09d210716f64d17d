/*
 * Settings contract: initialization, per-reason notification opt-outs, a battery-friendly mode
 * flag and CI_Reset.
 */
namespace alsanor.switchcraft.application {
	public interface IUserSettingsService {
		void Init();
		bool GetNotificationOptOutFor(NotificationReason reason);
		void SetNotificationOptOutFor(NotificationReason reason, bool status);
		bool IsInBatteryFriendlyMode { get; set; }
		void CI_Reset();
	}
}
