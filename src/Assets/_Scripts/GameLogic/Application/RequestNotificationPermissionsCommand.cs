/*
 * Asks the notification engine for permissions once the player has beaten enough levels, as set by
 * the notifications config.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

using Conditional = System.Diagnostics.ConditionalAttribute;

namespace alsanor.switchcraft.application
{
	public class RequestNotificationPermissionsCommand : BaseCommand
	{
        [Inject]
        protected IConfigService _configService;

        [Inject]
        protected ILocalNotificationServiceEngine _localNotificationServiceEngine;

		public RequestNotificationPermissionsCommand() {}

		/// <summary>
		/// Calls to this method compile only in iOS builds. With the default threshold of 5, a
		/// capped level count of 4 does nothing and 5 triggers the request.
		/// </summary>
		[Conditional("UNITY_IOS")]
		public void iOS_Execute()
		{
			int levelsBeaten = _commandFactory.Get<GetCurrentLevelCappedCommand>().Execute();
			NotificationsConfig config = _configService.GetConfig<GeneralConfig>().notificationsConfig;
			if(levelsBeaten >= config.levelsBeatenForIOSPermissionsRequest)
			{
				_localNotificationServiceEngine.RequestPermissions();
				SBDebug.AddBreadcrumb($"Requested local notifications to player after level {levelsBeaten}");
			}
		}
	}
}
