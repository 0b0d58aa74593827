/*
 * Backs a map page of properties. Init turns the passed property list into location view models,
 * then checks the location permission and requests it if it is not granted. ShowUserLocation ends
 * up true only when the final status is Granted. Both it and PropertyLocations raise change
 * notifications for the bound view.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;

    public class TaskListMapPageModel : FreshMvvm.FreshBasePageModel
    {
        private INavigationService _navigationService;
        public TaskListMapPageModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // Any other kind of init data leaves PropertyLocations unset, but the permission check
            // still runs.
            if (initData is IEnumerable<PropertyViewModel> properties)
            {
                this.PropertyLocations = new ObservableCollection<PropertyLocationViewModel>(
                    properties.Select(p => new PropertyLocationViewModel(this._navigationService, p)));
            }

            await GetLocationPermission();

        }

        private async System.Threading.Tasks.Task GetLocationPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                // The request returns a map from permission to status. If Location is absent from
                // that map, the status keeps its earlier non-granted value, so the user location
                // stays hidden.
                var result = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                //Best practice to always check that the key exists
                if (result.ContainsKey(Permission.Location))
                    status = result[Permission.Location];
            }

            this.ShowUserLocation = status == PermissionStatus.Granted;
        }
        bool showUserLocation;
        public bool ShowUserLocation
        {
            get
            {
                return showUserLocation;
            }
            set
            {
                showUserLocation = value;
                RaisePropertyChanged(nameof(ShowUserLocation));
            }
        }

        private ObservableCollection<PropertyLocationViewModel> _propertyLocations;

        public ObservableCollection<PropertyLocationViewModel> PropertyLocations   
        {
            get { return _propertyLocations; }
            set
            {
                // Notifies only when a different collection instance is assigned;
                // ObservableCollection reports changes to items within the same instance itself.
                if (value != _propertyLocations)
                {
                    _propertyLocations = value;
                    RaisePropertyChanged(nameof(PropertyLocations));
                }
            }
        }
    }
}
