/*
 * Reports whether the device has a connected network. It raises NetworkStatusChanged with that
 * state whenever the connectivity-change broadcast arrives, through a nested receiver that holds
 * its owning instance.
 */
using System;
using Android.Content;
using Android.Net;
using Application = Android.App.Application;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Asks the connectivity service and listens for its change broadcast.
    /// </summary>
    public class NetworkStatus : INetworkStatus
    {
        public event EventHandler<EventArgs<bool>> NetworkStatusChanged;

        public NetworkStatus()
        {
            // Each constructed instance registers its own receiver on the application context.
            Application.Context.RegisterReceiver(new ConnectivityReceiver(this), new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public bool IsNetworkAvailable()
        {
            var connectivity = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            // With no active network this is null, which is not equal to true, so the result is
            // false.
            return connectivity.ActiveNetworkInfo?.IsConnected == true;
        }

        private class ConnectivityReceiver : BroadcastReceiver
        {
            private readonly NetworkStatus owner;

            public ConnectivityReceiver(NetworkStatus owner)
            {
                this.owner = owner;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // The state is queried again here rather than read from the intent.
                owner.NetworkStatusChanged?.Invoke(owner, new EventArgs<bool>(owner.IsNetworkAvailable()));
            }
        }
    }
}
