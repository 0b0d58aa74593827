/*
 * Backs the task history page. Each time the view appears, it builds a fresh TaskHistoryViewModel
 * and reloads; the Refresh command reloads on demand. Reload fetches the raw history records,
 * groups them by calendar day with the newest day first, and wraps each record as a
 * TaskHistoryEntryViewModel. Setting History also signals InitialItem, which points the view at a
 * starting group. IsBusy gates Refresh, so a second refresh cannot start while one is running.
 */
using VelnoRio.Mobile.SupplierApp.Pages.TaskHistory;
using VelnoRio.Mobile.SupplierApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskHistoryPageModel : FreshMvvm.FreshBasePageModel
    {
        private readonly DataAccessManager dataAccessManager;

        private TaskHistoryViewModel _taskHistory;
        private IEnumerable<TaskHistoryGroupModel> _history;

        Command refresh;

        bool isBusy;

        public TaskHistoryPageModel(DataAccessManager dataAccessManager)
        {
            this.dataAccessManager = dataAccessManager;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            TaskHistory = new TaskHistoryViewModel(dataAccessManager);

            if (MustRefreshData())
            {
                await Reload();
            }
        }

        /// <summary>
        /// Groups are in descending date order, so the first group dated today or later is the
        /// newest such group. When every group is older, it falls back to the last group, which is
        /// the oldest. It returns null while History is unset.
        /// </summary>
        public object InitialItem
        {
            get
            {
                return _history?.FirstOrDefault(g => g.Date >= DateTime.Today) ?? _history?.LastOrDefault();
            }
        }

        public bool MustRefreshData()
        {
            // For now they always need to be refreshed
            return true;
        }

        public TaskHistoryViewModel TaskHistory
        {
            get { return _taskHistory; }
            set
            {
                if (_taskHistory != value)
                {
                    _taskHistory = value;
                    RaisePropertyChanged(nameof(TaskHistory));
                }
            }
        }

        public IEnumerable<TaskHistoryGroupModel> History
        {
            get
            {
                return _history;
            }

            set
            {
                if (_history != value)
                {
                    _history = value;
                    RaisePropertyChanged(nameof(History));
                    RaisePropertyChanged(nameof(InitialItem));
                }
            }
        }

        private async System.Threading.Tasks.Task Reload()
        {
            await TaskHistory.LoadHistoryAsync();

            // Records are grouped by TimeStamp.Date, so entries at 09:00 and 17:30 on the same day
            // share one group. Groups are then ordered newest day first, and each group's entries
            // are mapped and sorted newest first.
            History = TaskHistory?.History
                .OrderByDescending(x => x.TimeStamp)
                .GroupBy(t => t.TimeStamp.Date)
                .OrderByDescending(grp => grp.Key)
                .Select(dategrp =>
                    new TaskHistoryGroupModel(
                        dategrp.Key,
                        // Map to taskhistory objects
                        SynchronizationToTaskHistory(dategrp).ToList()
                   )
                ).ToList();
        }


        IEnumerable<BaseViewModel> SynchronizationToTaskHistory(IGrouping<DateTime, SynchronizationHistory> dategrp)
        {
            return from taskHistory in dategrp
                   select new TaskHistoryEntryViewModel(taskHistory) into entry
                   orderby entry.TimeStamp descending
                   select entry;
        }

        public ICommand Refresh
        {
            get
            {
                // The command is created once and cached, so IsBusy can notify the same instance.
                // Its can-execute check reads isBusy, and the finally block clears the flag even
                // when Reload throws.
                return refresh ?? (refresh = new Command(async (o) =>
                {
                    try
                    {
                        IsBusy = true;

                        await Reload();
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                }, (o) => !isBusy));
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
                // Re-evaluates whether Refresh can execute; if the command was never created,
                // there is nothing to notify.
                refresh?.ChangeCanExecute();
            }
        }
    }
}
