using System.Globalization;
using Android.Content;
using Plugin.CurrentActivity;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Hands the coordinates to whatever navigation app handles geo: URIs.
    /// </summary>
    public class NavigationService : INavigationService
    {
        public void NavigateTo(double latitude, double longitude)
        {
            var uri = Android.Net.Uri.Parse(string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={0},{1}", latitude, longitude));
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(Intent.ActionView, uri));
        }
    }
}
