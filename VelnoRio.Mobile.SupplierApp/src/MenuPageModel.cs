/*
 * Page model for the side menu. It exposes the menu pages and a selected item that falls back to
 * the first page, and it raises MenuItemSelected for page picks and log-off. It also subscribes to
 * the ServiceAgent logged-out and re-login messages and opens the login page modally. For
 * re-login, that page gets a bundle built from the stored user and environment. Neither message
 * pushes a login page when a LoginPage is already on top of the stack.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using VelnoRio.Mobile.SupplierApp.Services;
using FreshMvvm;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    using System.Collections.ObjectModel;

    public class MenuPageModel : FreshBasePageModel, IMenuPageModel
    {
        private readonly DialogService _dialogService;

        private readonly Services.ServiceAgent _serviceAgent;

        private readonly ISettingsStore _settingsStore;

        private Command openDebugLog;

        /// <summary>
        /// Starts with an empty handler, so the log-off command can invoke the event directly even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected = delegate { };

        public MenuPageModel(DialogService dialogService, Services.ServiceAgent serviceAgent, ISettingsStore settingsStore)
        {
            this._dialogService = dialogService;
            this._serviceAgent = serviceAgent;
            this._settingsStore = settingsStore;

            // The subscriptions are registered with this instance as subscriber and react to
            // messages sent by a ServiceAgent.
            MessagingCenter.Subscribe<ServiceAgent>(this, ServiceAgent.LoggedOutMessage, async sa => await this.OpenLoginPage());
            MessagingCenter.Subscribe<ServiceAgent>(this, ServiceAgent.ReloginMessage, async sa => await this.OpenReLoginPage());
        }

        private async System.Threading.Tasks.Task OpenLoginPage()
        {
            var navigationStack = this.CurrentPage.Navigation.NavigationStack;
            // The page is pushed only when the stack is null or empty, or its top page is not a
            // LoginPage. This keeps repeated messages from stacking several login pages. The true
            // argument pushes the page modally.
            if (navigationStack == null || navigationStack.Count == 0 || navigationStack[navigationStack.Count - 1].GetType() != typeof(LoginPage))
            {
                await this.CoreMethods.PushPageModel<LoginPageModel>(null, true);
            }
        }

        private async System.Threading.Tasks.Task OpenReLoginPage()
        {
            var navigationStack = this.CurrentPage.Navigation.NavigationStack;
            // Same top-of-stack check as OpenLoginPage.
            if (navigationStack == null || navigationStack.Count == 0 || navigationStack[navigationStack.Count - 1].GetType() != typeof(LoginPage))
            {
                await this.CoreMethods.PushPageModel<LoginPageModel>(
                    LoginPageModel.GetBundle(this.GetUserAndEnvironment()), true);
            }
        }

        private string GetUserAndEnvironment()
        {
            var envName = this._settingsStore.GetEnvironmentName();
            var userName = this._settingsStore.GetUserName();

            // EndsWith tests whether envName is a suffix of "prod". Example: "prod" gives the user
            // name alone, while "test" gives "user@@@test".
            return "prod".EndsWith(envName) ? userName : $"{userName}@@@{envName}";
        }

        private Command _logOffCommand;

        public ICommand LogOffCommand => this._logOffCommand ?? (this._logOffCommand = new Command(
                                             async obj =>
                                                 {
                                                     // DisplayAlert returns true for the Yes button, and
                                                     // only then is the user logged out.
                                                     if (
                                                         await
                                                             this._dialogService.DisplayAlert(
                                                             Resources.MenuLogOffPromptTitle,
                                                                 Resources.MenuLogOffPrompt,
                                                                 Resources.YesButtonText,
                                                                 Resources.NoButtonText))
                                                     {
                                                         await this._serviceAgent.LogoutAsync();
                                                     }

                                                     // Whether or not the user confirmed, the first page
                                                     // is reported as selected. This needs Pages to hold
                                                     // at least one item. Clearing the field makes the
                                                     // SelectedItem getter fall back to the first page.
                                                     this.MenuItemSelected(this, new MenuItemSelectedEventArgs(this._pages[0].Title));
                                                     this._selectedItem = null;
                                                     this.RaisePropertyChanged(nameof(this.SelectedItem));
                                                 }));

        private ObservableCollection<IMenuPageItemModel> _pages;

        public ObservableCollection<IMenuPageItemModel> Pages
        {
            get
            {
                // Reading Pages has a side effect: when nothing is selected, the first page
                // becomes selected and SelectedItem is raised so the bound list shows it.
                if (this._selectedItem == null && this._pages != null && this._pages.Count > 0)
                {
                    this._selectedItem = this._pages[0];
                    this.RaisePropertyChanged(nameof(this.SelectedItem));
                }
                return this._pages;
            }
            set
            {
                this._pages = value;
                // Called without a name, so the change is raised for Pages.
                this.RaisePropertyChanged();
            }
        }

        private IMenuPageItemModel _selectedItem;

        public IMenuPageItemModel SelectedItem
        {
            get
            {
                if (this._selectedItem == null && this._pages != null && this._pages.Count > 0)
                {
                    this._selectedItem = this._pages[0];
                }
                return this._selectedItem;
            }
            set
            {
                // Stores the value without raising a change notification.
                this._selectedItem = value;
            }
        }

        private ICommand _pageSelectedCommand;

        public ICommand PageSelectedCommand => this._pageSelectedCommand ?? (this._pageSelectedCommand = new Command(page =>
        {
            // A parameter that is not a menu page item is ignored.
            if (page is IMenuPageItemModel item)
            {
                this.MenuItemSelected?.Invoke(this, new MenuItemSelectedEventArgs(item.Title));
            }
        }));

        public ICommand OpenDebugLog => this.openDebugLog ?? (this.openDebugLog = new Command<object>(async (o) =>
       {
           // Pushed non-modally, unlike the login pages.
           await this.CoreMethods.PushPageModel<DebugLogPageModel>();
       }));
    }
}
