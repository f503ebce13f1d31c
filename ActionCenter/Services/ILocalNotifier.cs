/*
 * The platform's local notifications: showing the badge count and cancelling a notification.
 */
using System;

namespace ActionCenter.Services
{
    public interface ILocalNotifier
    {
        void MakeBadgeNotification(int number, DateTime time);

        void Cancel(int id);
    }
}
