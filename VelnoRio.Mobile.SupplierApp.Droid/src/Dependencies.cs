using VelnoRio.Mobile.SupplierApp.Droid;
using Xamarin.Forms;

// The platform services App.Bootstrap and the page models get from DependencyService.
[assembly: Dependency(typeof(AndroidSettingsStore))]
[assembly: Dependency(typeof(AndroidSQLite))]
[assembly: Dependency(typeof(BadgeNumberControl))]
[assembly: Dependency(typeof(BundleData))]
[assembly: Dependency(typeof(CrashReporting))]
[assembly: Dependency(typeof(CultureProvider))]
[assembly: Dependency(typeof(ImageService))]
[assembly: Dependency(typeof(LogcatLogger))]
[assembly: Dependency(typeof(NavigationService))]
[assembly: Dependency(typeof(NetworkActivityIndicator))]
[assembly: Dependency(typeof(NetworkStatus))]
[assembly: Dependency(typeof(PhotoPickerService))]
[assembly: Dependency(typeof(PushNotifications))]
[assembly: Dependency(typeof(RequestSync))]
[assembly: Dependency(typeof(UserNotificationService))]
