/*
 * Base page model for task-list pages. It keeps the dialog service and service agent passed in by
 * the subclass. It forwards accept and reject calls to the agent, and shows Yes/No alerts through
 * the dialog service. Each subclass must supply RefreshView.
 */
using System.Threading.Tasks;

using FreshMvvm;

using VelnoRio.Mobile.SupplierApp.Services;

namespace VelnoRio.Mobile.SupplierApp.Pages.SharedViewModels
{
    public abstract class ITaskListPageModel : FreshBasePageModel
    {
        internal readonly DialogService dialogService;
        internal readonly ServiceAgent serviceAgent;

        public abstract void RefreshView();

        /// <summary>
        /// The tuple assignment sets both readonly fields in one step. They are internal, so code
        /// in the same assembly can call the services directly.
        /// </summary>
        public ITaskListPageModel(DialogService dialogService, ServiceAgent serviceAgent) => 
            (this.dialogService, this.serviceAgent) = (dialogService, serviceAgent);

        public async Task<bool> AcceptTask(Task task) => await serviceAgent.AcceptTask(task);
        public async Task<bool> RejectTask(Task task) => await serviceAgent.RejectTask(task);

        /// <summary>
        /// Returns the awaited DisplayAlert result shown with localized Yes and No buttons.
        /// </summary>
        public async Task<bool> ShowDialog(string title, string message) => await dialogService.DisplayAlert(title, message, Resources.YesButtonText, Resources.NoButtonText);

        public async Task<bool> RejectDialog() => await dialogService.DisplayAlert(
            Resources.RejectTaskDialogTitle, Resources.RejectTaskDialogMessage,
            Resources.YesButtonText, Resources.NoButtonText);
    }
}
