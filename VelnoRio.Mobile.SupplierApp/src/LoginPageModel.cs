/*
 * Collects a user name and password, logs in through ServiceAgent and pops the modal page on
 * success, reporting failures in an alert. IsBusy blocks a second attempt while one is running.
 */
using System;
using System.Windows.Input;
using FreshMvvm;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Logs in with "user" or "user@@@environment" and a password, then closes the modal page.
    /// </summary>
    public class LoginPageModel : FreshBasePageModel
    {
        private readonly ServiceAgent serviceAgent;
        private readonly DialogService dialogService;
        private Command login;
        private bool isBusy;

        public LoginPageModel(ServiceAgent serviceAgent, DialogService dialogService)
        {
            this.serviceAgent = serviceAgent;
            this.dialogService = dialogService;
        }

        /// <summary>
        /// The bundle is the string itself, so Init reads it back as the prefilled user name.
        /// </summary>
        public static object GetBundle(string userAndEnvironment) => userAndEnvironment;

        public override void Init(object initData)
        {
            base.Init(initData);
            // Init data that is not a string leaves UserName null.
            UserName = initData as string;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                RaisePropertyChanged();
                // The command may not exist yet when IsBusy is first set.
                login?.ChangeCanExecute();
            }
        }

        public ICommand Login => login ?? (login = new Command(async () =>
        {
            IsBusy = true;
            try
            {
                // Empty fields fail before any network call; only the user name is trimmed.
                if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password) || !await serviceAgent.LoginAsync(UserName.Trim(), Password))
                {
                    await dialogService.DisplayAlert(Resources.LoginFailedTitle, Resources.LoginFailedMessage, Resources.OKButtonText);
                    return;
                }
                await CoreMethods.PopPageModel(true);
            }
            catch (Exception ex)
            {
                // Unlike a rejected login, an exception shows its own message.
                await dialogService.DisplayAlert(Resources.LoginFailedTitle, ex.Message, Resources.OKButtonText);
            }
            finally
            {
                // Runs on every path, so the command is always enabled again.
                IsBusy = false;
            }
        }, () => !isBusy));
    }
}
