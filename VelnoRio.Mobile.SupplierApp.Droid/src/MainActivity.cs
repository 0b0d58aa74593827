/*
 * Hosts the Xamarin.Forms app as the launcher activity and connects Android-only services to it.
 * OnCreate initialises the Forms, current-activity and maps plugins, registers for push, schedules
 * the periodic sync job, then loads and starts the App and publishes itself as Instance.
 * Permission results are forwarded to the permissions plugin. Image-picker results that arrive
 * under PickImageId are turned into a file path through MediaStore and handed to the waiting
 * PickImageTaskCompletionSource.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Xamarin.Forms.Platform.Android;

namespace VelnoRio.Mobile.SupplierApp.Droid
{
    /// <summary>
    /// Orientation and screen-size changes are handled without recreating the activity, and
    /// SingleTop reuses an instance that is already on top of the stack.
    /// </summary>
    [Activity(
		Label = "@string/app_name",
		Icon = "@drawable/icon",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		MainLauncher = true,
		LaunchMode = LaunchMode.SingleTop)]
	public class MainActivity : FormsAppCompatActivity
	{
		/// <summary>
		/// Null until OnCreate completes; PhotoPickerService reads it to start the picker and to
		/// receive the result.
		/// </summary>
		internal static MainActivity Instance { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

            // Forms.Init has to run before App is constructed later in OnCreate.
            Xamarin.Forms.Forms.Init(this, bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            Xamarin.FormsMaps.Init(this, bundle);
            new PushNotifications().RegisterForNotifications();
            SetupPendingSync();

            var app = new App();
			LoadApplication(app);

            app.Initialize(new AppStartupParameters(pushNotificationType: null));
            Instance = this;

		}

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void SetupPendingSync()
        {
            JobInfo.Builder builder = JobSchedulerHelpers.CreateJobBuilderUsingJobId<SynJob>(ApplicationContext, 1);
            builder.SetPersisted(true);
            builder.SetRequiredNetworkType(NetworkType.Any);
            // 15 * 60 * 1000 = 900000 ms, which is one run every fifteen minutes; scheduling id 1
            // again on each launch replaces the earlier job with that id.
            builder.SetPeriodic(15 * 60 * 1000);
            builder.SetRequiresDeviceIdle(false);
            JobInfo jobInfo = builder.Build();
            var jobScheduler = (JobScheduler)GetSystemService(Context.JobSchedulerService);
            jobScheduler.Schedule(jobInfo);
        }

        public static readonly int PickImageId = 1000;

        public TaskCompletionSource<string> PickImageTaskCompletionSource { set; get; }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            // Results for other request codes are left to the base class. A picker result needs
            // PickImageTaskCompletionSource to be set already, and a cancelled pick or a missing
            // intent completes it with null.
            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    // Opening the stream throws if the chosen uri cannot be read, before any path
                    // lookup; the stream itself is closed at once.
                    ContentResolver.OpenInputStream(uri)?.Dispose();

                    string path = GetFilePath(uri);

                    PickImageTaskCompletionSource.SetResult(path);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        /// <summary>
        /// Document ids have the form "type:number", and the part after the colon is used as the
        /// MediaStore row id; other uris end in the row id. Returns "" when no row matches.
        /// </summary>
        private string GetFilePath(Android.Net.Uri uri)
        {
            string path = "";

            // For example, the document id image:42 and a uri ending in /42 both give 42.
            string id = Android.Provider.DocumentsContract.IsDocumentUri(this, uri)
                ? Android.Provider.DocumentsContract.GetDocumentId(uri).Split(':').Last()
                : uri.LastPathSegment;
            string[] filePathColumn = { MediaStore.MediaColumns.Data };
            string imageSelection = MediaStore.Images.ImageColumns.Id + "=?";

            using (Android.Database.ICursor imageCursor = ContentResolver.Query(
                MediaStore.Images.Media.ExternalContentUri, filePathColumn, imageSelection, new string[] { id }, null))
            {
                int columnIndex = imageCursor.GetColumnIndex(filePathColumn[0]);
                if (imageCursor.MoveToFirst())
                {
                    path = imageCursor.GetString(columnIndex);
                }
            }

            return path;
        }

    }
}
