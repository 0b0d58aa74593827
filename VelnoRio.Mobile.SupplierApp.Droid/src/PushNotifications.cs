using System;
using Android.Content;
using Android.Provider;
using Application = Android.App.Application;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Push messages arrive as the broadcast "&lt;package&gt;.PUSH_RECEIVED"; the device id is the push token.
    /// Registration and listeners are static, because MainActivity registers on an instance of its own
    /// while ServiceAgent listens on the DependencyService one.
    /// </summary>
    public class PushNotifications : IPushNotifications
    {
        private static BroadcastReceiver receiver;

        private static EventHandler<PushNotificationReceivedEventArgs> received;

        public event EventHandler OnFailedToRegisterForRemoteNotifications
        {
            add { }
            remove { }
        }

        public event EventHandler<PushNotificationReceivedEventArgs> OnPushNotificationReceived
        {
            add => received += value;
            remove => received -= value;
        }

        public string GetDeviceToken() => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

        public string GetPushNotificationPlatform() => "Android";

        public void RegisterForNotifications()
        {
            if (receiver == null)
            {
                receiver = new PushReceiver();
                Application.Context.RegisterReceiver(receiver, new IntentFilter(Application.Context.PackageName + ".PUSH_RECEIVED"));
            }
        }

        public void UnRegisterForNotifications()
        {
            if (receiver != null)
            {
                Application.Context.UnregisterReceiver(receiver);
                receiver = null;
            }
        }

        private class PushReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                received?.Invoke(this, new PushNotificationReceivedEventArgs(null));
            }
        }
    }
}
