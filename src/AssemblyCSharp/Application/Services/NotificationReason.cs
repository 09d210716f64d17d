/*
 * Reasons a notification can be opted out of; LivesRefilled is the only value.
 */
namespace alsanor.switchcraft.application {
	public enum NotificationReason {
		LivesRefilled
	}
}
