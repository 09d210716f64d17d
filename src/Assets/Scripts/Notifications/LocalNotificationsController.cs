/*
 * Answers each request from the local notification engine to schedule notifications by running
 * ScheduleAllLocalNotificationsCommand. The listener is added on construction and removed on
 * teardown, so requests reach it only while the controller exists.
 */
using alsanor.spiritbubbles;
using alsanor.spiritbubbles.foundation;

namespace alsanor.switchcraft.application
{
    public class LocalNotificationsController : BaseCommandController
    {
        [Inject]
        protected ILocalNotificationServiceEngine _localNotificationServiceEngine;

        protected override void OnPostConstruct()
        {
            _localNotificationServiceEngine.OnShouldScheduleLocalNotifications.AddListener(HandleShouldScheduleLocalNotifications);
        }

        protected override void OnDeconstruct()
        {
            _localNotificationServiceEngine.OnShouldScheduleLocalNotifications.RemoveListener(HandleShouldScheduleLocalNotifications);
        }

        private void HandleShouldScheduleLocalNotifications()
        {
            _commandFactory.Get<ScheduleAllLocalNotificationsCommand>().Execute();
        }
    }
}
