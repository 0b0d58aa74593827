/*
 * The push notification contract: queries for the device token and platform name, calls to
 * register and unregister, and events for a registration failure and a received notification.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IPushNotifications
    {
        string GetDeviceToken();

        string GetPushNotificationPlatform();

        event EventHandler OnFailedToRegisterForRemoteNotifications;
        event EventHandler<PushNotificationReceivedEventArgs> OnPushNotificationReceived;

        void UnRegisterForNotifications();

        void RegisterForNotifications();
    }
}
