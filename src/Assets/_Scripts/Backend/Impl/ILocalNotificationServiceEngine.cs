/*
 * Declares a scheduling signal, a call that schedules a notification body after a delay, and a
 * permission request.
 */
using System;
using Alsanor.Signals;

namespace alsanor.switchcraft.application
{
    public interface ILocalNotificationServiceEngine
    {
        Signal OnShouldScheduleLocalNotifications { get; }
        void ScheduleNotification(string body, TimeSpan delay);
        void RequestPermissions();
    }
}
