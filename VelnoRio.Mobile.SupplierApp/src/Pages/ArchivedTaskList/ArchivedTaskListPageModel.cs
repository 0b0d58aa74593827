/*
 * Page model that shows archived tasks grouped by assigned date, where each date lists a property
 * header followed by that property's tasks. When the page appears, it starts an archive sync
 * through the Refresh command and then loads the archived tasks the service returns. When the
 * sync-done message reports changes, the list is rebuilt, and logout clears it. A semaphore stops
 * those rebuilds from overlapping. Choosing a task opens its details page, and the selection is
 * then cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using VelnoRio.Mobile.SupplierApp.Extensions;
using VelnoRio.Mobile.SupplierApp.Pages.SharedViewModels;
using VelnoRio.Mobile.SupplierApp.Services;

using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList
{
    public class ArchivedTaskListPageModel : ITaskListPageModel
    {
        /// <summary>
        /// The initial count is 1, so only one LoadTasks rebuilds Groups at a time, whether it was
        /// started by the page appearing or by the sync-done message.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
        private readonly ICultureProvider cultureProvider;
        private readonly DataAccessManager dataAccessManager;
        private readonly LanguageHelper languageHelper;
        private readonly TaskService service;
        private bool onChildPageResult;

        public const string TaskViewModelUpdatedMessage = "TaskViewModelUpdated";

        private ObservableCollection<ArchivedTaskListGroupModel> groups;
        private bool isBusy;
        private object selectedItem;
        private Command refresh;

        public ArchivedTaskListPageModel(ICultureProvider cultureProvider,
                                  DataAccessManager dataAccessManager,
                                  DialogService dialogService,
                                  LanguageHelper languageHelper,
                                  ServiceAgent serviceAgent,
                                  TaskService taskService) : base(dialogService, serviceAgent)
        {
            this.cultureProvider = cultureProvider;
            this.dataAccessManager = dataAccessManager;
            this.languageHelper = languageHelper;
            this.service = taskService;

            
            // Both subscriptions are keyed on this instance. Logout empties the list, and a
            // finished archive sync may reload it.
            Xamarin.Forms.MessagingCenter.Subscribe<ServiceAgent>(this, ServiceAgent.LoggedOutMessage, LoggedOut);
            Xamarin.Forms.MessagingCenter.Subscribe<ServiceAgent, SynchronizationDoneMessageArgs>(this, ServiceAgent.SynchronizationOfArchiveDoneMessage, LoadArchiveDone);


        }

        /// <summary>
        /// The Refresh command's async body returns at its first await, so LoadTasks here usually
        /// reads the archive before the sync ends. The sync-done message covers this by reloading
        /// when anything changed.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (!onChildPageResult)
            {
                OnCreatePage();
            }
            onChildPageResult = false;
            await LoadTasks();
        }

        private void OnCreatePage()
        {
            // CanExecute is false while IsBusy is set, so a sync that is already running is not
            // started a second time.
            if (Refresh.CanExecute(""))
            {
                Refresh.Execute("");
            }
        }

        private async System.Threading.Tasks.Task LoadTasks()
        {
            await semaphore.WaitAsync();

            try
            {
               var archivedTasks = await service.GetArchivedTaskWithProperties();

                // Sorting by area, street, street number and home number before grouping keeps
                // that address order. GroupBy preserves the order of elements within each group
                // and orders keys by first appearance.
                var orderedTaskProps = archivedTasks.OrderBy(t => t.Item2.Area)
                    .ThenBy(t => t.Item2.Address1)
                    .ThenBy(t => t.Item2.StreetNo)
                    .ThenBy(t => t.Item2.HomeNo)
                    .ToList();

     
                IEnumerable<IGrouping<DateTime,Tuple<Task, Property>>> groupedByDate = orderedTaskProps.GroupBy(t => t.Item1.AssignedDate);

                // Creates one PropertyViewModel per property, shared by its header and its tasks
                // in every date group. Distinct uses Property's own equality, and ToDictionary
                // throws if two of the remaining items share a PropertyId.
                Dictionary<Guid, PropertyViewModel> propertyViewModels = orderedTaskProps
                                       .Select(t => t.Item2)
                                       .Distinct()
                                       .ToDictionary(t => t.PropertyId, t => new PropertyViewModel(t, this));

                // Date groups are in ascending date order, and within each one a property header
                // comes before its tasks. For example, on one date, two tasks for property A and
                // one for B give [A, taskA1, taskA2, B, taskB1].
                Groups = new ObservableCollection<ArchivedTaskListGroupModel>(groupedByDate
                                                        .OrderBy(grp => grp.Key)
                                                        .Select(dategrp =>
                                                        {
                                                            return new ArchivedTaskListGroupModel(dategrp.Key,
                                                                        dategrp.GroupBy(t => t.Item2.PropertyId)
                                                                               .SelectMany(propgrp =>
                                                                               {
                                                                                   return new object[] { propertyViewModels[propgrp.Key] }.Concat(
                                                                                                            propgrp.Select(t => new TaskViewModel(t.Item1,
                                                                                                                        propertyViewModels[propgrp.Key], this)));
                                                                               })
                                                                               .ToList());
                                                        }));


            }
            finally
            {
                // Released in finally so that a failed load does not block every later load.
                semaphore.Release();
            }
        }

        private void LoggedOut(ServiceAgent sender)
        {
            Groups = null;
        }

        private async void LoadArchiveDone(ServiceAgent sender, SynchronizationDoneMessageArgs eventArgs)
        {
            if (eventArgs.AnyChanges)
            {
                await LoadTasks();
            }
        }

        public ObservableCollection<ArchivedTaskListGroupModel> Groups
        {
            get { return groups; }
            set
            {
                if (groups != value)
                {
                    groups = value;
                    // InitialItem is derived from groups, so a change to it is raised along with
                    // Groups.
                    RaisePropertyChanged(nameof(Groups));
                    RaisePropertyChanged(nameof(InitialItem));
                }
            }
        }

        public object InitialItem
        {
            get
            {
                // Takes the first group dated today or later, or else the last, most recent past
                // group, and returns its first item, which is a property header. For example,
                // groups for yesterday and tomorrow give tomorrow's first header. Returns null
                // when there are no groups.
                return (groups?.FirstOrDefault(g => g.Date >= DateTime.Today)
                     ?? groups?.LastOrDefault())?.FirstOrDefault();
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // Selection acts as a tap. A TaskViewModel opens the details page for its task and
                // property, while a property header does nothing. The selection is then reset to
                // null and announced, so the list clears it and the same row can be chosen again.
                if (selectedItem != value)
                {
                    if (value is TaskViewModel taskViewModel)
                    {
                        var dictionary = TaskDetailsPageModel.GetBundle(taskViewModel.Task, taskViewModel.PropertyViewModel);
                        CoreMethods.PushPageModel<TaskDetailsPageModel>(dictionary, false, true);
                    }
                    selectedItem = null;
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public ICommand Refresh
        {
            get
            {
                // Created once and then cached. IsBusy is cleared in finally even if the sync
                // throws.
                return refresh ?? (refresh = new Command(async o =>
                                                  {
                                                      try
                                                      {
                                                          IsBusy = true;
                                                          await service.SyncArchiveTask();
                                                      }
                                                      finally
                                                      {
                                                          IsBusy = false;
                                                      }
                                                  },
                                                  o => !isBusy));
            }
        }

        /// <summary>
        /// Runs the same archive sync as Refresh, but without first checking IsBusy.
        /// </summary>
        public override async void RefreshView()
        {
            try
            {
                IsBusy = true;
                await service.SyncArchiveTask();
            }
            finally
            {
                IsBusy = false;
            }
        }

    }

}
