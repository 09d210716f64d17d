/*
 * Pausing the player loop is how these tests leave the app, and unpausing is how they come back;
 * the notifications the game scheduled are read from NotificationService.
 */
using System;
using System.Linq;
using Alsanor.Notifications;
using Switchcraft.Host;
using UnityEngine.StandIn;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>Local notifications are scheduled when the player leaves the app and cancelled when they come back.</summary>
    public class NotificationsTests : Player
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each one starts with no notifications.
        /// </summary>
        public NotificationsTests() => NotificationService.notifications.Clear();

        [Fact]
        public void LeavingSchedulesLivesRefilledAndThreeEveningRemindersThatComingBackCancels()
        {
            // Three lives with the next due in 10 minutes: the fourth comes then and the fifth 30
            // minutes later.
            var refilled = DateTime.UtcNow.AddMinutes(10 + 30);
            Launch(Alice(change: Lives(3, nextInMinutes: 10)));
            Program.Run(1);

            PlayerLoop.Pause(true);

            var scheduled = NotificationService.notifications.OrderBy(n => n.FireDate).ToList();
            Assert.Equal(4, scheduled.Count);
            Assert.Equal("Lives refilled! Time for class.", scheduled[0].Body);
            Assert.InRange((scheduled[0].FireDate.ToUniversalTime() - refilled).TotalSeconds, -5, 5);
            // The three reminders fall 3, 13 and 30 local days after today.
            Assert.Equal(new[] { 3, 13, 30 }, scheduled.Skip(1).Select(n => (n.FireDate.Date - DateTime.Today).Days));
            Assert.All(scheduled.Skip(1), n => Assert.InRange(n.FireDate.Hour, 18, 21));

            PlayerLoop.Pause(false);
            // Six seconds after coming back, every scheduled notification has been cancelled.
            Program.Run(6);

            Assert.Empty(NotificationService.notifications);
        }

        [Fact]
        public void WithFullLivesOnlyRemindersAreScheduledAndLeavingAgainSoonAddsNothing()
        {
            Launch(Alice());
            Program.Run(1);

            PlayerLoop.Pause(true);
            Assert.Equal(3, NotificationService.notifications.Count);
            Assert.DoesNotContain(NotificationService.notifications, n => n.Body.StartsWith("Lives"));

            PlayerLoop.Pause(false);
            // Leaving again two seconds later leaves the count at 3, so no reminders are added
            // twice.
            Program.Run(2);
            PlayerLoop.Pause(true);

            Assert.Equal(3, NotificationService.notifications.Count);
        }
    }
}
