/*
 * Builds and maintains a task list grouped by assigned date, where each group holds a property row
 * followed by that property's task rows. The page model loads tasks through the task service,
 * sorts them by area and address, groups them by date and property, and replaces Groups as a
 * whole, with a semaphore so only one load runs at a time. A load runs on appearance, or after a
 * synchronization message, only when changes arrived or the last load was on another calendar day.
 * Login, logout and task-update messages set the busy state, clear the list or update one task row
 * in place. Each group offers commands to map its open tasks' properties and to accept or reject
 * all of its tasks after a confirmation dialog.
 */
using FreshMvvm;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using VelnoRio.Mobile.SupplierApp.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Pages.TaskList
{
    /// <summary>
    /// One date's section of the list: its items are the flat property and task rows that LoadTasks
    /// builds, and its commands act on the row collection passed as the command parameter.
    /// </summary>
    public class TaskListGroupModel : ObservableCollection<BaseViewModel>
    {
        private SharedViewModels.ITaskListPageModel _taskListPage;
        private DateTime date;
        private FreshBasePageModel page;

        /// <summary>
        /// Statuses that enable ShowMap: the command can run only when at least one task in the
        /// parameter has one of these statuses.
        /// </summary>
        private static IEnumerable<TaskStatus> TaskStatusToShow => new[] { TaskStatus.Accepted, TaskStatus.Committed, TaskStatus.InProgress };

        public TaskListGroupModel(FreshBasePageModel page, DateTime date, IList<BaseViewModel> rows, SharedViewModels.ITaskListPageModel taskListPage) : base(rows)
        {
            this.page = page;
            Date = date;
            _taskListPage = taskListPage;
        }

        public DateTime Date
        {
            get => date;
            set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Date)));
                }
            }
        }

        Command showMap;
        /// <summary>
        /// Created on first access and cached. Done and Rejected tasks are left out, and properties
        /// shared by several tasks are reduced to one per Id, so each property appears on the map
        /// once. Nothing is pushed if every task was filtered out.
        /// </summary>
        public Command ShowMap => showMap ?? (showMap = new Command(async o =>
        {
            IEnumerable<TaskViewModel> tasksToShow = (o as IEnumerable)?.OfType<TaskViewModel>();
            TaskStatus[] finishingTasks = new[] { TaskStatus.Done, TaskStatus.Rejected };
            var currentTasks = tasksToShow.Where(t => !finishingTasks.Contains(t.TaskStatus));
            var properties = currentTasks.Select(t => t.PropertyViewModel).GroupBy(t => t.Id).Select(grp => grp.First());
            if (properties.Any()) await page.CoreMethods.PushPageModel<TaskListMapPageModel>(properties, false, true);
        }, o =>
        {
            IEnumerable<TaskViewModel> tasks = (o as IEnumerable)?.OfType<TaskViewModel>();
            return tasks?.Any() == true && tasks.Where(t => TaskStatusToShow.Contains(t.TaskStatus)).Any();
        }));

        private Command acceptAllTasksCommand;
        public Command AcceptAllTasksCommand => acceptAllTasksCommand ?? (acceptAllTasksCommand = new Command<IEnumerable>(async o =>
        {
            // The dialog message is formatted with this group's date. Tasks are changed only if
            // the user confirms.
            var accepted = await _taskListPage.ShowDialog(Resources.AcceptTasksDialogTitle, string.Format(Resources.AcceptTasksDateDialogMessage, date));
            if (accepted)
            {
                HandleTasks(o, _taskListPage.AcceptTask);
            }
        }));

        private Command rejectAllTasksCommand;
        public Command RejectAllTasksCommand => rejectAllTasksCommand ?? (rejectAllTasksCommand = new Command<IEnumerable>(async o =>
        {
            var rejected = await _taskListPage.ShowDialog(Resources.RejectTasksDialogTitle, string.Format(Resources.RejectTasksDateDialogMessage, date));
            if (rejected)
            {
                HandleTasks(o, _taskListPage.RejectTask);
            }
        }));

        /// <summary>
        /// This is async void, so it returns to the calling command at its first await, and the
        /// command's delegate finishes before the loop does. Tasks are changed one after another,
        /// in row order.
        /// </summary>
        private async void HandleTasks(IEnumerable o, Func<Task, System.Threading.Tasks.Task<bool>> changeStatus)
        {
            IEnumerable<TaskViewModel> tasksToChange = o.OfType<TaskViewModel>();

            // This exclusion set differs from ShowMap's: it skips Done and InProgress tasks and
            // keeps Rejected ones, which are passed to changeStatus.
            TaskStatus[] finishingTasks = new[] { TaskStatus.Done, TaskStatus.InProgress };
            var currentTasks = tasksToChange.Where(t => !finishingTasks.Contains(t.TaskStatus));

            foreach (var task in currentTasks)
            {
                await changeStatus(task.Task); //Do not await and loading perzistence gets disabled in SDK
            }
        }
    }

    public class TaskListPageModel : SharedViewModels.ITaskListPageModel
    {
        private readonly TaskService taskService;
        /// <summary>
        /// Allows one LoadTasks at a time, so an appearance and a synchronization message that
        /// arrive together cannot build Groups concurrently.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public TaskListPageModel(DialogService dialogService, LanguageHelper languageHelper, TaskService taskService) : base(dialogService, taskService.GetServiceAgent)
        {
            this.taskService = taskService;
            MessagingCenter.Subscribe<ServiceAgent, Task>(this, ServiceAgent.TaskUpdatedMessages, TaskUpdated);
            MessagingCenter.Subscribe<ServiceAgent, LoggedInMessageArgs>(this, ServiceAgent.LoggedInMessage, LoggedIn);
            MessagingCenter.Subscribe<ServiceAgent>(this, ServiceAgent.LoggedOutMessage, LoggedOut);
            MessagingCenter.Subscribe<ServiceAgent, SynchronizationDoneMessageArgs>(this, ServiceAgent.SynchronizationDoneMessage, SynchronizationDone);
        }

        private void TaskUpdated(ServiceAgent service, Task task)
        {
            // Searches every group for the task row with the same LocalId and updates that row's
            // model in place, without reloading. Updates for tasks not in the list are ignored.
            if (Groups?.SelectMany(g => g.Where(i => i is TaskViewModel).Where(i => (i as TaskViewModel).Task.LocalId == task.LocalId)).FirstOrDefault() is TaskViewModel tvm)
            {
                tvm.UpdateModel(task);
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            if (MustRefreshData())
            {
                await LoadTasks();
            }
        }

        DateTime? dataLastLoaded;

        /// <summary>
        /// Example: data loaded yesterday at 23:50 and shown again today at 00:10 gives different
        /// dates, so the list reloads. It also returns true before the first load and after logout.
        /// </summary>
        private bool MustRefreshData()
        {
            if (!dataLastLoaded.HasValue) return true;
            return dataLastLoaded.Value.Date != DateTime.Now.Date;
        }

        private async System.Threading.Tasks.Task LoadTasks()
        {
            await semaphore.WaitAsync();
            try
            {
                var tasksAndProperties = await taskService.GetActiveTaskWithProperties();
                // The sort runs before grouping, and GroupBy keeps the source order inside each
                // group. Rows therefore stay ordered by area, street, street number and home
                // number within each date and property.
                var tasksAndPropertiesSorted = tasksAndProperties.ToList()
                        .OrderBy(t => t.Item2.Area).ThenBy(t => t.Item2.Address1).ThenBy(t => t.Item2.StreetNo).ThenBy(t => t.Item2.HomeNo);
                var tasksAndPropertiesGrouped = tasksAndPropertiesSorted.GroupBy(t => t.Item1.AssignedDate);
                // Dates are in ascending order. Each date's rows are built per property as a
                // property row followed by its tasks, and Groups is then replaced, which also
                // raises InitialItem.
                Groups = new ObservableCollection<TaskListGroupModel>(
                    from dategrp in tasksAndPropertiesGrouped.OrderBy(grp => grp.Key)
                    select new TaskListGroupModel(this, dategrp.Key, dategrp
                            .GroupBy(t => t.Item2.PropertyId)
                            .SelectMany(propgrp => CreatePropertyTaskGroup(propgrp, dategrp))
                            .ToList(), this)
                    );

                // Set only after a successful build. A failed load leaves the old timestamp, so
                // the next appearance or sync can try again.
                dataLastLoaded = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Errors are reported and not rethrown, so the list keeps its previous contents.
                FreshIOC.Container.Resolve<ICrashReporting>().Report(ex);
            }
            finally
            {
                semaphore.Release();
            }
        }

        private IEnumerable<BaseViewModel> CreatePropertyTaskGroup(System.Linq.IGrouping<Guid, Tuple<Task, Property>> propgrp, System.Linq.IGrouping<DateTime, Tuple<Task, Property>> dategrp)
        {
            // The property is taken from the first tuple in the date group with this PropertyId.
            // The one PropertyViewModel is shared by the header row and every task row of the
            // property.
            var propertyViewModel = new PropertyViewModel(dategrp.FirstOrDefault(x => x.Item2.PropertyId == propgrp.Key).Item2, this);
            IEnumerable<BaseViewModel> result = new[] { propertyViewModel };
            return result.Concat(propgrp.Select(t => new TaskViewModel(t.Item1, propertyViewModel, this)));
        }

        private void LoggedOut(ServiceAgent sender)
        {
            // Clearing Groups also resets InitialItem and makes the next login show the busy
            // indicator; the next appearance or sync loads again.
            Groups = null;
            // Makes MustRefreshData return true, so the next appearance or sync reloads.
            dataLastLoaded = null;
        }

        private async void LoggedIn(ServiceAgent sender, LoggedInMessageArgs eventArgs)
        {
            // The busy indicator shows only when no rows are loaded yet, or when the app was
            // started from a push notification.
            IsBusy = (groups?.Count ?? 0) == 0 || eventArgs.StartupPushNotificationType.HasValue;
            try
            {
                await taskService.Refresh();
            }
            catch (OfflineException)
            {
                //Do not do anything. IsBusy field is set to false inf finally.
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlert(Resources.TaskListPageSyncErrorTitle, string.Format(Resources.TaskListPageSyncError, ex.Message), "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void SynchronizationDone(ServiceAgent sender, SynchronizationDoneMessageArgs eventArgs)
        {
            // Reloads when the sync brought changes, or when the day has rolled over since the
            // last load, even if nothing changed.
            if (eventArgs.AnyChanges || MustRefreshData())
            {
                await LoadTasks();
            }
        }

        private ObservableCollection<TaskListGroupModel> groups;
        public ObservableCollection<TaskListGroupModel> Groups
        {
            get => groups;
            set
            {
                if (groups != value)
                {
                    groups = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(InitialItem));
                }
            }
        }

        /// <summary>
        /// Picks the first row of the earliest group dated today or later. If every group is in the
        /// past, it picks the first row of the last group. Example: groups for yesterday and
        /// tomorrow give tomorrow's first property row. With no groups it is null.
        /// </summary>
        public object InitialItem => groups?.FirstOrDefault(g => g.Date >= DateTime.Today)?.FirstOrDefault() ?? groups?.LastOrDefault()?.FirstOrDefault();

        bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                // No equality check, so every assignment raises a change notification.
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        object selectedItem;
        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                // The selection is always reset to null and announced, which clears the highlight
                // and lets the same row be tapped again. Only task rows open the details page;
                // property rows are just deselected.
                if (selectedItem != value)
                {
                    if (value is TaskViewModel tvm)
                    {
                        CoreMethods.PushPageModel<TaskDetailsPageModel>(TaskDetailsPageModel.GetBundle(tvm.Task, tvm.PropertyViewModel), false, true);
                    }
                    selectedItem = null;
                    RaisePropertyChanged();
                }
            }
        }

        private Command refresh;
        /// <summary>
        /// Only refreshes through the task service and toggles IsBusy. Groups itself is rebuilt
        /// here only by LoadTasks, which runs on appearance or on a synchronization message.
        /// Exceptions are not caught here, but the finally block still clears IsBusy.
        /// </summary>
        public System.Windows.Input.ICommand Refresh => refresh ?? (refresh = new Command(async o =>
        {
            try
            {
                IsBusy = true;
                await taskService.Refresh();
            }
            finally
            {
                IsBusy = false;
            }
        }, o => !isBusy));

        /// <summary>
        /// Does the same work as the Refresh command, for refreshes started by the base page model
        /// instead of by the list.
        /// </summary>
        public async override void RefreshView()
        {
            try
            {
                IsBusy = true;
                await taskService.Refresh();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
