/*
 * Schedules device notifications after a wait with a repeat interval and returns a string for
 * each; payload and androidIcon default to null. Received and clicked notifications raise events
 * with a string and an IDictionary.
 */
using System;
using System.Collections;
using Valdaro.Core;

namespace Valdaro.Services
{
    public interface ILocalNotificationsService
    {
        event Action<string, IDictionary> NotificationReceived;
        event Action<string, IDictionary> NotificationClicked;

        string ScheduleNotification(
            string androidTitle,
            string message,
            TimeSpan waitTime,
            NotificationRepeatInterval repeat,
            IDictionary payload = null,
            string androidIcon = null);

        void CancelAllNotifications();
    }
}
