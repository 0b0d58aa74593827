/*
 * Drives the task details page. A bundle built by GetBundle is unpacked in Init into a
 * TaskDetailsViewModel, whose steps, property notes and event notes are loaded in that order
 * before status updates start. After that the page model listens on MessagingCenter: an event-note
 * update reloads the event notes, and a finished synchronization that lists this task as
 * unassigned shows an alert and returns to the root page. UpdateViewModel swaps in a replacement
 * view model with the same TaskId and reloads it. The commands push the map, event-note and
 * gallery pages, passing the current Task or its property data.
 */
using FreshMvvm;
using Newtonsoft.Json;
using VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList;
using VelnoRio.Mobile.SupplierApp.Pages.TaskList;
using VelnoRio.Mobile.SupplierApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Task = VelnoRio.Mobile.SupplierApp.Task;
using Xamarin.Forms;    

namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskDetailsPageModel : FreshBasePageModel
    {
        private readonly EventNoteDataHelper eventNoteDataHelper;

        private readonly ICultureProvider cultureProvider;
        private readonly DataAccessManager dataAccessManager;
        private readonly ServiceAgent serviceAgent;
        private readonly DialogService dialogService;
        private readonly LanguageHelper languageHelper;
        /// <summary>
        /// Only the SelectedItem setter assigns this field, and it only assigns null, so the getter
        /// reads null.
        /// </summary>
        private object _selectedItem;
        private ICommand _showMap;
        private TaskDetailsViewModel _task;
        private Command createEventNote;
        private Command openGallery;

        /// <summary>
        /// Packs the task and its property into the Tuple&lt;Task, PropertyViewModel&gt; that Init
        /// requires, task first.
        /// </summary>
        public static object GetBundle(Task task, PropertyViewModel property)
        {
            return Tuple.Create(task, property);
        }

        public TaskDetailsPageModel(ICultureProvider cultureProvider, DataAccessManager dataAccessManager, ServiceAgent serviceAgent, DialogService dialogService, LanguageHelper languageHelper, EventNoteDataHelper eventNoteDataHelper)
        {
            this.cultureProvider = cultureProvider;
            this.dataAccessManager = dataAccessManager;
            this.serviceAgent = serviceAgent;
            this.dialogService = dialogService;
            this.languageHelper = languageHelper;
            this.eventNoteDataHelper = eventNoteDataHelper;
        }

        /// <summary>
        /// Init is async void, so its caller does not wait for the loads. The subscriptions and
        /// status updates are set up only after all three loads finish.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            // A null bundle or one of another type, such as a bare Task, fails this pattern match
            // and throws.
            if (!(initData is Tuple<Task, PropertyViewModel> tuple))
            {
                throw new ArgumentNullException(nameof(initData), $"Invalid argument passed to {nameof(TaskDetailsPageModel)}");
            }

            Task = new TaskDetailsViewModel(
                tuple.Item1,
                tuple.Item2,
                cultureProvider,
                dataAccessManager,
                dialogService,
                languageHelper,
                serviceAgent);

            
            // Each load is awaited before the next one starts.
            await Task.LoadTaskStepsAsync();
            await Task.LoadPropertyNotesAsync();
            await Task.LoadEventNotesAsync(eventNoteDataHelper);

            
            // Because the subscriptions come after the loads, a message sent while loading is not
            // handled by this page model. PageWasPoppedHandler removes both subscriptions.
            MessagingCenter.Subscribe<EventNoteService>(this, EventNoteService.EventNoteUpdatedMessage, EventNoteUpdated);
            MessagingCenter.Subscribe<ServiceAgent, SynchronizationDoneMessageArgs>(this, ServiceAgent.SynchronizationDoneMessage, SynchronizationDone);
            PageWasPopped += PageWasPoppedHandler;

            // Lays out the current page again once the loaded data is in place.
            CurrentPage.ForceLayout();

            Task.StartTaskStatusUpdates();
        }
        /// <summary>
        /// Both subscriptions are removed and the status updates stop when the page is popped.
        /// </summary>
        private void PageWasPoppedHandler(object sender, EventArgs eventArgs)
        {
            MessagingCenter.Unsubscribe<EventNoteService>(this, EventNoteService.EventNoteUpdatedMessage);
            MessagingCenter.Unsubscribe<ServiceAgent, SynchronizationDoneMessageArgs>(this, ServiceAgent.SynchronizationDoneMessage);
            Task?.StopTaskStatusUpdates();
        }

        public override void ReverseInit(object returnedData)
        {
            // Status updates run again when another page returns to this one; UpdateViewModel
            // starts them on any new instance it receives.
            base.ReverseInit(returnedData);
            Task?.StartTaskStatusUpdates();
        }

        private async void EventNoteUpdated(EventNoteService obj)
        {
            // Reloads the whole event-note list for this task whichever note changed; the sender
            // is not used.
            await Task.LoadEventNotesAsync(eventNoteDataHelper);
        }

        private void SynchronizationDone(ServiceAgent sender, SynchronizationDoneMessageArgs args)
        {
            // Returning early here keeps a null LocalId on the task from matching a null LocalId
            // in the list.
            if (args?.UnassignedTasks == null || Task?.LocalId == null)
            {
                return;
            }

            if (args?.UnassignedTasks?.Any(t => t?.LocalId == Task?.LocalId) == true)
            {
                // The alert and the navigation are posted to the main thread. PopToRoot is awaited
                // after DisplayAlert, so the page closes only once the alert is dismissed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await dialogService.DisplayAlert(Resources.TaskDetailsTaskUnassignedMessageTitle, Resources.TaskDetailsTaskUnassignedMessage, Resources.OKButtonText);
                    await CoreMethods.PopToRoot(true);
                });
            }
        }

        /// <summary>
        /// Both overloads forward a TaskViewModelUpdated message, from either task list page, to
        /// UpdateViewModel.
        /// </summary>
        private async void TaskViewModelUpdated(ArchivedTaskListPageModel sender, TaskViewModelUpdatedMessageArgs args)
        {
            await UpdateViewModel(args);
        }

        private async void TaskViewModelUpdated(TaskListPageModel sender, TaskViewModelUpdatedMessageArgs args)
        {
            await UpdateViewModel(args);
        }

        private async System.Threading.Tasks.Task UpdateViewModel(TaskViewModelUpdatedMessageArgs args)
        {
            if (Task == null)
            {
                return;
            }

            // Only a message about the task shown here is applied. A null args or
            // PreviousTaskViewModel yields a null TaskId, which does not match a non-null TaskId.
            if (Task.TaskId == args?.PreviousTaskViewModel?.TaskId)
            {
                // The status is captured before replacement so the done alert fires only on a
                // change. For example, InProgress before and Done after shows it, but Done before
                // and after does not.
                var oldStatus = Task.TaskStatus;
                // A null NewTaskViewModel still replaces Task, which leaves the page with no view
                // model and skips the reloads.
                Task = args.NewTaskViewModel;
                if (Task != null)
                {
                    await Task.LoadTaskStepsAsync();
                    await Task.LoadPropertyNotesAsync();
                    await Task.LoadEventNotesAsync(eventNoteDataHelper);
                    CurrentPage.ForceLayout();

                    // Start again status updates since we got a new TaskViewModel instance
                    Task.StartTaskStatusUpdates();

                    // Show message if task is done
                    var newStatus = Task.TaskStatus;

                    if (oldStatus != newStatus && newStatus == TaskStatus.Done)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Uses the unassigned-alert title with the task-done message.
                            await dialogService.DisplayAlert(Resources.TaskDetailsTaskUnassignedMessageTitle, Resources.TaskDetailsTaskDoneMessage, Resources.OKButtonText);
                        });
                    }
                }
            }
        }

        public object SelectedEventNote
        {
            // Always reads null, so the bound selection reads as cleared.
            get { return null; }

            set
            {
                if (value == null)
                    return;

                // The value is cast with as, so a value that is not an EventNote reaches GetBundle
                // as null.
                var bundle = EventNotePageModel.GetBundle(value as EventNote, Task.Property.HouseRefNo);

                CoreMethods.PushPageModel<EventNotePageModel>(bundle, false, true);
                // Raising the change makes the binding read the null getter again.
                RaisePropertyChanged(nameof(SelectedEventNote));
            }
        }
        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning a different value stores null instead and notifies, so a selection is
                // cleared right after it is made. Assigning the same value does nothing.
                if (_selectedItem != value)
                {
                    _selectedItem = null;
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public ICommand ShowMap
        {
            // Created on first read and cached; the command parameter is ignored.
            get => _showMap ?? (_showMap = new Command((o) => ShowMapDetails()));
        }

        private async void ShowMapDetails()
        {
            // The whole TaskDetailsViewModel is the map page's init data.
            await CoreMethods.PushPageModel<TaskDetailsMapPageModel>(
                Task,
                false,
                true
                );
        }

        public TaskDetailsViewModel Task
        {
            get => _task;
            set
            {
                // Notifies only when a different instance is assigned.
                if (!ReferenceEquals(_task, value))
                {
                    _task = value;
                    RaisePropertyChanged(nameof(Task));
                }
            }
        }

        /// <summary>
        /// Builds a new array on each read.
        /// </summary>
        private static IEnumerable<TaskStatus> ActiveTaskStatus => new[] { TaskStatus.Accepted, TaskStatus.Committed, TaskStatus.InProgress };

        /// <summary>
        /// Can execute when the status is Accepted, Committed or InProgress, when there is no
        /// status date, or when the status date is later than midnight at the start of today. A
        /// status dated yesterday disables it, while one dated today at 09:00 enables it.
        /// </summary>
        public ICommand CreateEventNote => createEventNote ?? (createEventNote = new Command(async o =>
        {
            // A new note is bundled from EventId and HouseRefNo, whereas SelectedEventNote passes
            // an existing note.
            await CoreMethods.PushPageModel<EventNotePageModel>(EventNotePageModel.GetBundle(Task.EventId, Task.Property.HouseRefNo), false, true);
        }, o => ActiveTaskStatus.Contains(_task.TaskStatus) || _task.TaskStatusDate == null || _task.TaskStatusDate > DateTime.Now.Date));

        public ICommand OpenGallery => openGallery ?? (openGallery = new Command(async (o) =>
        {
            // The gallery receives only the property Id.
            await CoreMethods.PushPageModel<ImageGalleryPageModel>(Task.Property.Id, false, true);
        }));
    }
}
