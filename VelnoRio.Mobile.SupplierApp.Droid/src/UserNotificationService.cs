/*
 * Shows a Snackbar on the current activity's root content view, optionally with one action, and
 * logs each message to logcat. When the process is not in the foreground, the message is only
 * logged and no Snackbar is made.
 */
using System;
using Android.App;
using Android.Support.Design.Widget;
using Android.Util;
using Plugin.CurrentActivity;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    public class UserNotificationService : IUserNotificationService
    {
        public void Snack(string message, int duration, string actionText = null, Action<object> action = null)
        {
            if (isApplicationInTheBackground())
            {
                Log.Debug("MELLEREX", "App in background. No SnackBar:" + message);
                return;
            }

            Log.Debug("MELLEREX", "SnackBar:" + message);

                      var snackbar = Snackbar.Make(CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content), message, duration);

            // The action button is added only when both the text and the callback are given.
            if (actionText != null && action != null)
            {
                snackbar.SetAction(actionText, action);
            }

            snackbar.Show();
        }

        private bool isApplicationInTheBackground()
        {
            var processInfo = new ActivityManager.RunningAppProcessInfo();

            ActivityManager.GetMyMemoryState(processInfo);

            // Any importance other than Foreground, including a visible but unfocused process,
            // counts as background.
            return processInfo.Importance != Importance.Foreground;
        }
    }
}
