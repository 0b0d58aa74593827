using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Android has no status-bar network indicator; the activity's indeterminate progress is shown instead.
    /// </summary>
    public class NetworkActivityIndicator : INetworkActivityIndicator
    {
        private bool visible;

        public bool Visible
        {
            get => visible;
            set
            {
                visible = value;
                Device.BeginInvokeOnMainThread(() => CrossCurrentActivity.Current.Activity?.SetProgressBarIndeterminateVisibility(value));
            }
        }
    }
}
