// Stand-in for the Android parts of the support library's Snackbar, Plugin.CurrentActivity, Xamarin.Forms.Maps (FormsMaps.Init), Plugin.Permissions and Plugin.Media (camera).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;

namespace Android.Support.Design.Widget
{
    // The screen shows the last snack bar; `snack` runs its action.
    public class Snackbar : Java.Lang.Object
    {
        internal string Text { get; private set; }

        internal string ActionText { get; private set; }

        internal Action<View> Action { get; private set; }

        internal View View { get; private set; }

        /// <summary>
        /// The duration is ignored: the bar stays until another replaces it or the snack command
        /// runs its action.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar { View = view, Text = text };

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            ActionText = text;
            Action = clickHandler;
            return this;
        }

        public void Show() => Phone.Snack = this;
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}

namespace Xamarin
{
    // The map stand-in needs no native set-up.
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Plugin.Permissions
{
    // Grants a permission group when the app's manifest declares one of its Android permissions.
    public class PermissionsImplementation : IPermissions
    {
        static readonly Dictionary<Permission, string[]> groups = new Dictionary<Permission, string[]>
        {
            [Permission.Camera] = new[] { "CAMERA" },
            [Permission.Location] = new[] { "ACCESS_COARSE_LOCATION", "ACCESS_FINE_LOCATION" },
            [Permission.MediaLibrary] = new[] { "READ_EXTERNAL_STORAGE" },
            [Permission.Storage] = new[] { "READ_EXTERNAL_STORAGE", "WRITE_EXTERNAL_STORAGE" }
        };

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        /// <summary>
        /// Always false here, so callers never show a rationale.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// Shows no prompt: a group counts as granted only when the manifest lists one of its
        /// permissions.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, Status));

        /// <summary>
        /// Empty, since requests here finish at once and leave nothing to answer.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }

        static PermissionStatus Status(Permission permission) =>
            groups.TryGetValue(permission, out var names) && names.Any(n => Phone.Permissions.Contains("android.permission." + n)) ? PermissionStatus.Granted : PermissionStatus.Denied;
    }
}

namespace Plugin.Media
{
    // The device's camera: a photo is a generated 2000x1500 JPEG written to the app's pictures folder.
    public class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Opens no camera app and never gives null, which the plugin does when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var taken = DateTime.Now;
            var path = Path.Combine(Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).Path, options.Directory ?? "", options.Name ?? $"IMG_{taken:yyyyMMdd_HHmmss}.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var surface = SKSurface.Create(new SKImageInfo(2000, 1500)))
            using (var paint = new SKPaint { Color = SKColors.DarkSlateGray })
            using (var font = new SKFont { Size = 120 })
            {
                surface.Canvas.Clear(SKColors.LightSteelBlue);
                surface.Canvas.DrawRect(0, 1000, 2000, 500, paint);
                surface.Canvas.DrawText(taken.ToString("yyyy-MM-dd HH:mm:ss"), 200, 600, font, paint);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, options.CompressionQuality))
                using (var file = File.Create(path))
                {
                    data.SaveTo(file);
                }
            }
            return Task.FromResult(new MediaFile(path));
        }
    }
}
