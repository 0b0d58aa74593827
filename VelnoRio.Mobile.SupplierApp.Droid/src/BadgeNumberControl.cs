/*
 * Updates the launcher's badge count by broadcasting the badge-update intent with the count and
 * the package and activity class it belongs to.
 */
using Android.Content;
using Application = Android.App.Application;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Launchers that show app badges listen for this broadcast.
    /// </summary>
    public class BadgeNumberControl : IBadgeNumberControl
    {
        public void SetBadgeNumber(int badgeNumber)
        {
            // A plain broadcast, so nothing reports whether any launcher received it.
            var intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
            intent.PutExtra("badge_count", badgeNumber);
            intent.PutExtra("badge_count_package_name", Application.Context.PackageName);
            intent.PutExtra("badge_count_class_name", typeof(MainActivity).FullName);
            Application.Context.SendBroadcast(intent);
        }
    }
}
