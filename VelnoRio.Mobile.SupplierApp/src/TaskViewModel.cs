/*
 * Row view model for one task in the task list. It exposes fields of the wrapped Task model and
 * formats an estimated duration and a start/complete time window. It looks up a localized short
 * status text. Accept and reject are forwarded to the task list page, and reject asks for
 * confirmation first. UpdateModel replaces the Task and raises change notifications for each
 * derived property, so bound rows refresh without a new view model.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System;

    using VelnoRio.Mobile.SupplierApp.Pages.SharedViewModels;

    using Xamarin.Forms;

    public class TaskViewModel : BaseViewModel
    {
        /// <summary>
        /// Task here is the app's task model, not System.Threading.Tasks.Task.
        /// </summary>
        public Task Task { get; private set; }
        public PropertyViewModel PropertyViewModel { get; }

        private ITaskListPageModel taskListPage;

        public TaskViewModel(Task task, PropertyViewModel propertyViewModel, ITaskListPageModel taskListPage)
        {

            this.Task = task;
            this.PropertyViewModel = propertyViewModel;
            this.taskListPage = taskListPage;
        }

        public string TaskDescription => this.Task.TaskDescription;

        public string EventTaskType => this.Task.EventTaskType;

        /// <summary>
        /// Only hours and minutes are shown. Example: 135 minutes gives "2:15", but 1500 minutes
        /// (one day and one hour) gives "1:00" because whole days are dropped.
        /// </summary>
        public string EstimatedTime => this.Task?.EstimatedMinutes != null
            ? string.Format(
                "{0}:{1:D2}",
                TimeSpan.FromMinutes((double)this.Task.EstimatedMinutes.Value).Hours,
                TimeSpan.FromMinutes((double)this.Task.EstimatedMinutes.Value).Minutes)
            : null;

        public string TaskTimeSpan
        {
            get
            {
                string timeString = null;
                // The event type is matched case-insensitively under the current culture.
                if ("BookingEvent".Equals(this.Task.EventTaskType, StringComparison.CurrentCultureIgnoreCase))
                {
                    // the event is a booking event
                    if (this.Task.StartAfter.HasValue)
                    {
                        // Only the date part of StartAfter is compared with AssignedDate, so a
                        // booking start on another day is left out.
                        if (this.Task.StartAfter.Value.Date == this.Task.AssignedDate)
                        {
                            // the task should start after something and
                            // the start after is on the same date as our run task.
                            timeString = string.Format(Resources.TaskStartAfterShortFmt, this.Task.StartAfter, this.Task.PreviousPeriodStatus);
                        }
                    }

                    if (this.Task.CompleteBefore.HasValue)
                    {
                        if (this.Task.CompleteBefore.Value.Date == this.Task.AssignedDate)
                        {
                            // the task should complete before something and
                            // the complete before is on the same date as our run task.
                            timeString = $"{timeString} / {string.Format(Resources.TaskCompleteBeforeShortFmt, this.Task.CompleteBefore, this.Task.NextPeriodStatus)}".TrimStart(' ', '/');
                        }
                    }
                }
                else
                {
                    // the event is not a booking event.
                    if (this.Task.StartAfter.HasValue)
                    {
                        timeString = string.Format(Resources.TaskStartAfterShortFmtNoStatus, this.Task.StartAfter);
                    }

                    if (this.Task.CompleteBefore.HasValue)
                    {
                        timeString = $"{timeString} / {string.Format(Resources.TaskCompleteBeforeShortFmtNoStatus, this.Task.CompleteBefore)}".TrimStart(' ', '/');
                    }
                }

                // With no times at all, the no-time-span resource text is shown instead of "".
                if (string.IsNullOrWhiteSpace(timeString))
                {
                    timeString = Resources.TaskNoTimeSpan;
                }

                return timeString;
            }

        }

        public bool IsReadyForService => this.Task.ReadyForService;

        public VelnoRio.Mobile.SupplierApp.TaskStatus TaskStatus => this.Task.TaskStatus;

        /// <summary>
        /// The resource key is built as "TaskStatusShortText_" plus the status name, for example
        /// "TaskStatusShortText_Done". A missing key yields null.
        /// </summary>
        public string TaskStatusShortText => Resources.ResourceManager.GetString(nameof(this.Task.TaskStatus) + "ShortText_" + this.Task.TaskStatus);

        /// <summary>
        /// Change notifications are raised for the derived properties but not for Task itself, and
        /// PropertyViewModel stays the same.
        /// </summary>
        public void UpdateModel(Task task)
        {
            this.Task = task;
            this.RaisePropertyChanged(nameof(this.TaskDescription));
            this.RaisePropertyChanged(nameof(this.EventTaskType));
            this.RaisePropertyChanged(nameof(this.EstimatedTime));
            this.RaisePropertyChanged(nameof(this.TaskTimeSpan));
            this.RaisePropertyChanged(nameof(this.TaskStatus));
            this.RaisePropertyChanged(nameof(this.TaskStatusShortText));
            this.RaisePropertyChanged(nameof(this.IsReadyForService));
        }

        private Command acceptTaskCommand;

        private Command rejectTaskCommand;

        /// <summary>Gets the accept task command.</summary>
        ///
        /// <value>The accept task command.</value>
        public Command AcceptTaskCommand => this.acceptTaskCommand ?? (this.acceptTaskCommand = new Command<object>(
                                                async o =>
                                                    {
                                                        // A parameter that is not a Task reaches AcceptTask
                                                        // as null.
                                                        var task = o as Task;
                                                        await this.taskListPage.AcceptTask(task);
                                                    }));

        public Command RejectTaskCommand => this.rejectTaskCommand ?? (this.rejectTaskCommand = new Command<object>(
                                                async o =>
                                                    {
                                                        // The parameter is cast only after the user confirms
                                                        // the reject dialog.
                                                        if (await this.taskListPage.RejectDialog())
                                                        {
                                                            var task = o as Task;
                                                            await this.taskListPage.RejectTask(task);
                                                        }
                                                    }));
    }
}
