// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init sets Forms up headless on the device stand-in's main thread,
// and FormsAppCompatActivity hosts the app on the text screen (the renderers' stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool subscribed;

        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            // DependencyService scans once, at its first Get: the app's assemblies must be known before.
            var app = activity.GetType().Assembly;
            Registrar.ExtraAssemblies = new[] { app }.Concat(app.GetReferencedAssemblies().Select(Assembly.Load)).ToArray();
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.PhoneInfo();
            // The idiom is always Phone here; Android's Forms.Init picks Tablet when the screen is
            // wide enough.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResources>();
            DependencyService.Register<IDeserializer, Platform.Android.Deserializer>();
            Plugin.Permissions.CrossPermissions.Current = Plugin.Permissions.PermissionsImplementation.Current;
            Plugin.Media.CrossMedia.Current = new Plugin.Media.MediaImplementation();
            if (!subscribed)
            {
                subscribed = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(Screen.Dialogs, Page.AlertSignalName, (p, a) => Screen.Open(a));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Screen.Dialogs, Page.ActionSheetSignalName, (p, a) => Screen.Open(a));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Screen.Start(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }

        public override void OnBackPressed()
        {
            if (Screen.Top()?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Phone.Main.IsMain;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always light here; Android reports dark when the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.Main.Post(action);

        public Ticker CreateTicker() => new MainTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Large => 18,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();

        /// <summary>
        /// The stub's StartActivity only prints this intent, so no browser or other app opens the
        /// URI as it would on Android.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Application.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.Main.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication() => Phone.Activity?.Finish();

        /// <summary>
        /// Every view measures 100 by 20 here whatever its content or constraints; on Android the
        /// native control is measured.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    // Animation ticks come from a thread of their own and run quietly on the main thread.
    sealed class MainTicker : Ticker
    {
        Thread thread;
        volatile bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            if (thread == null)
            {
                thread = new Thread(() =>
                {
                    while (true)
                    {
                        Thread.Sleep(16);
                        if (enabled)
                        {
                            Phone.Main.Post(() => SendSignals(), quiet: true);
                        }
                    }
                }) { IsBackground = true };
                thread.Start();
            }
        }

        protected override void DisableTimer() => enabled = false;
    }

    sealed class PhoneInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes here for a 1080 by 1920 screen at scale 3; on Android these come from the
        /// display's metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                // Each device style is an empty Label style in this stub; Android fills them with
                // font settings from the platform theme.
                styles[key] = new Style(typeof(Label));
            }
            return styles;
        }
    }

    // The app's isolated storage (image cache): a folder in its files dir.
    sealed class IsolatedStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.App.Application.Context.FilesDir.Path, "isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(System.IO.File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(System.IO.File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(System.IO.File.Open(Full(path), mode, access, share));
    }

    // Application.Properties in a file of the app's files dir.
    sealed class Deserializer : IDeserializer
    {
        static string File => Path.Combine(global::Android.App.Application.Context.FilesDir.Path, "PropertyStore.forms");

        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!System.IO.File.Exists(File))
            {
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
            }
            using (var stream = System.IO.File.OpenRead(File))
            {
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = System.IO.File.Create(File))
            {
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }
}
