/*
 * Page model for a map showing the property of one task. Init takes the TaskDetailsViewModel
 * passed in on navigation and puts its property into a one-item PropertyLocations collection. It
 * then checks location permission, requesting it if needed, and sets ShowUserLocation from the
 * outcome. NavigateTo passes the first location's coordinates to the navigation service.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;

    using FreshMvvm;

    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;

    using Xamarin.Forms.Maps;

    public class TaskDetailsMapPageModel : FreshBasePageModel
    {
        private INavigationService _navigationService;

        public TaskDetailsMapPageModel(INavigationService navigationService)
        {
            this._navigationService = navigationService;
        }

        /// <summary>
        /// The cast throws if initData is not a TaskDetailsViewModel. The method is async void, and
        /// the locations are set before the permission await, so they are available while the
        /// prompt is shown.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            var taskDetailsViewModel = (TaskDetailsViewModel)initData;
            var propertyViewModel = taskDetailsViewModel.Property;
            this.PropertyLocations = new ObservableCollection<PropertyLocationViewModel>(new[] { new PropertyLocationViewModel(this._navigationService, propertyViewModel) });

            await this.GetLocationPermission();
        }

        private ICommand _navigateTo;

        public ICommand NavigateTo => this._navigateTo ?? (this._navigateTo = new Xamarin.Forms.Command(o =>
        {
            var loc = this.PropertyLocations?.FirstOrDefault();
            // Latitude and Longitude are non-nullable doubles, so this check passes whenever a
            // location exists.
            if (loc?.Latitude != null && loc.Longitude != null)
            {
                this._navigationService.NavigateTo(loc.Latitude, loc.Longitude);
            }
        }));

        private async System.Threading.Tasks.Task GetLocationPermission()
        {
            var locationPermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (locationPermissionStatus != PermissionStatus.Granted)
            {
                var permissions = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                // The request returns statuses keyed by permission, and the status for location
                // replaces the one checked above.
                locationPermissionStatus = permissions[Permission.Location];
            }

            // Any status other than Granted hides the user location.
            if (locationPermissionStatus == PermissionStatus.Granted)
            {
                this.ShowUserLocation = true;
            }
            else
            {
                this.ShowUserLocation = false;
            }
        }


        private bool showUserLocation;

        public bool ShowUserLocation
        {
            get
            {
                return this.showUserLocation;
            }

            set
            {
                // The change is raised on every set, even when the value is the same.
                this.showUserLocation = value;
                this.RaisePropertyChanged(nameof(this.ShowUserLocation));
            }
        }

        private ObservableCollection<PropertyLocationViewModel> _propertyLocations;

        public ObservableCollection<PropertyLocationViewModel> PropertyLocations
        {
            get
            {
                return this._propertyLocations;
            }
            set
            {
                if (this._propertyLocations != value)
                {
                    this._propertyLocations = value;
                    this.RaisePropertyChanged(nameof(this.PropertyLocations));
                }
            }
        }
    }
}
