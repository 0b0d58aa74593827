using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Shows alerts on the current main page. Callers may run on any thread; the alert is opened on
    /// the main thread.
    /// </summary>
    public class DialogService
    {
        public System.Threading.Tasks.Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var result = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    result.SetResult(await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel));
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            });
            return result.Task;
        }
    }
}
