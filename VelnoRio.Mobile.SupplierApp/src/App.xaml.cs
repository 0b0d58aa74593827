/*
 * Runs app startup. The constructor registers platform services from Xamarin.Forms
 * DependencyService and shared singletons in the FreshIOC container, sets the resource culture,
 * creates two services early, then installs a master-detail menu as the main page. The order
 * matters because the later steps and Initialize resolve types that Bootstrap registers.
 * Initialize is called separately and passes the push notification type to the ServiceAgent
 * singleton. OnStart starts App Center analytics and crash reporting.
 */
using FreshMvvm;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList;
using VelnoRio.Mobile.SupplierApp.Pages.TaskList;
using VelnoRio.Mobile.SupplierApp.Services;
using System.ComponentModel;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Flag kept in Application.Properties under "isLogging". The getter returns true only when
        /// the key exists and holds a boxed bool true, so a missing key or a value of another type
        /// reads as false.
        /// </summary>
        public static bool DebugLog
        {
            get => Current.Properties.ContainsKey("isLogging") && (Current?.Properties["isLogging"] as bool?) == true;
            set => Current.Properties["isLogging"] = value;
        }

        public App()
        {
            InitializeComponent();
            Bootstrap();
            SetupCulture();
            SetupServiceLayer();
            SetupNavigation();
        }

        public void Initialize(AppStartupParameters parameters)
        {
            // Must run after the constructor, since ServiceAgent is registered in Bootstrap; a
            // null push type is passed on as is.
            FreshIOC.Container.Resolve<ServiceAgent>().Initialize(parameters.PushNotificationType);
        }

        protected override void OnStart()
        {
            base.OnStart();

            AppCenter.Start("android={android-app-secret};ios={ios-app-secret}",
                  typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Each DependencyService.Get result is registered as a fixed instance. The concrete types
        /// are registered as container-built singletons, so their constructor dependencies must be
        /// registered before they are first resolved.
        /// </summary>
        private void Bootstrap()
        {
            // Input dependencies
            FreshIOC.Container.Register<IBadgeNumberControl>(DependencyService.Get<IBadgeNumberControl>());
            FreshIOC.Container.Register<ICultureProvider>(DependencyService.Get<ICultureProvider>());
            FreshIOC.Container.Register<INavigationService>(DependencyService.Get<INavigationService>());
            FreshIOC.Container.Register<INetworkActivityIndicator>(DependencyService.Get<INetworkActivityIndicator>());
            FreshIOC.Container.Register<INetworkStatus>(DependencyService.Get<INetworkStatus>());
            FreshIOC.Container.Register<IPushNotifications>(DependencyService.Get<IPushNotifications>());
            FreshIOC.Container.Register<ISettingsStore>(DependencyService.Get<ISettingsStore>());
            FreshIOC.Container.Register<ISQLite>(DependencyService.Get<ISQLite>());
            FreshIOC.Container.Register<IImageService>(DependencyService.Get<IImageService>());
            FreshIOC.Container.Register<IPhotoPickerService>(DependencyService.Get<IPhotoPickerService>());
            FreshIOC.Container.Register<ICrashReporting>(DependencyService.Get<ICrashReporting>());

            // Services and data agents
            FreshIOC.Container.Register<IRequestSync>(DependencyService.Get<IRequestSync>());

            FreshIOC.Container.Register<TaskDataHelper, TaskDataHelper>().AsSingleton();
            FreshIOC.Container.Register<TaskService, TaskService>().AsSingleton();

            FreshIOC.Container.Register<IDeviceLogger>(DependencyService.Get<IDeviceLogger>());
            FreshIOC.Container.Register<DataAccessManager, DataAccessManager>().AsSingleton();
            FreshIOC.Container.Register<DialogService, DialogService>().AsSingleton();
            FreshIOC.Container.Register<LanguageHelper, LanguageHelper>().AsSingleton();

            FreshIOC.Container.Register<ServiceAgent, ServiceAgent>().AsSingleton();
            FreshIOC.Container.Register<TaskService, TaskService>().AsSingleton();

            FreshIOC.Container.Register<EventNoteDataHelper, EventNoteDataHelper>().AsSingleton();
            FreshIOC.Container.Register<EventNoteService, EventNoteService>().AsSingleton();
            FreshIOC.Container.Register<SynchronizationService, SynchronizationService>().AsSingleton();
        }

        private void SetupCulture()
        {
            // Needs ICultureProvider from Bootstrap; sets the culture used to look up localized
            // resource strings.
            SupplierApp.Resources.Culture = FreshIOC.Container.Resolve<ICultureProvider>().GetCurrentCultureInfo();
        }

        private void SetupServiceLayer()
        {
            // Resolving now creates these singletons at app start instead of on first use. The
            // returned instances can be discarded because the container keeps them.
            FreshIOC.Container.Resolve<EventNoteService>();
            FreshIOC.Container.Resolve<SynchronizationService>();
        }

        private void SetupNavigation()
        {
            // Popover makes the menu slide over the detail page rather than sit beside it.
            var mainContainer = new MasterDetailNavigationContainer<MenuPageModel>
            {
                MasterBehavior = MasterBehavior.Popover
            };
            mainContainer.Init("Menu", "Menu.png");
            // Each call takes a title string and an icon file name.
            mainContainer.AddPage<TaskListPageModel>("TaskListPageTitle", "Tasks.png");
            mainContainer.AddPage<ArchivedTaskListPageModel>("ArchivePageTitle", "archive.png");
            mainContainer.AddPage<TaskHistoryPageModel>("TaskHistoryPageTitle", "history.png");
            mainContainer.AddPage<AboutPageModel>("AboutPageTitle", "about.png");

            MainPage = mainContainer;
        }
    }
}
