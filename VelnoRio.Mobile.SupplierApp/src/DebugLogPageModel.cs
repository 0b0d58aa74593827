/*
 * Drives a page that lists stored log entries newest first and lets the user clear them and switch
 * logging on or off. Each time the view appears it builds a fresh DebugLogPageViewModel and,
 * because MustRefreshData returns true, reloads. Reload is shared by the appear handler, the clear
 * command and the refresh command: it asks that view model to load the entries and then publishes
 * them, sorted, into Log. The logging switch reads and writes the app-wide App.DebugLog flag
 * rather than a field of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class DebugLogPageModel : FreshBasePageModel
    {
        private readonly DataAccessManager dataAccessManager;
        private DebugLogPageViewModel _debugLog;

        public DebugLogPageModel(DataAccessManager dataAccessManager)
        {
            this.dataAccessManager = dataAccessManager;
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // A new view model is made on every appearance, and the commands below use DebugLog
            // without a null check, so they expect the page to have appeared at least once.
            DebugLog = new DebugLogPageViewModel(dataAccessManager);

            if (MustRefreshData())
            {
                await Reload();
            }
        }

        public bool MustRefreshData() => true;

        public DebugLogPageViewModel DebugLog
        {
            get { return _debugLog; }
            set
            {
                // Notification is raised only when a different instance is assigned, so assigning
                // the same object again does not rebind the view.
                if (!ReferenceEquals(_debugLog, value))
                {
                    _debugLog = value;
                    RaisePropertyChanged();
                }
            }
        }

        private IEnumerable<LogEntry> _log;

        public IEnumerable<LogEntry> Log
        {
            get => _log; set
            {
                // Reload assigns a new ordered sequence each time, so this reference check passes
                // on every reload.
                if (!ReferenceEquals(_log, value))
                {
                    _log = value;
                    RaisePropertyChanged();
                }
            }
        }

        private Command clearLogCmd;

        /// <summary>
        /// Clearing goes through the view model and then reloads, so the list shows whatever is
        /// left in storage.
        /// </summary>
        public ICommand ClearLogCmd => clearLogCmd ?? (clearLogCmd = new Command(async (o) =>
        {
            await DebugLog.ClearLogAsync();
            await Reload();
        }));

        private Command logDataCmd;

        public ICommand LogDataCmd => logDataCmd ?? (logDataCmd = new Command((o) =>
        {
            LogData = !LogData;
        }));

        public string LogDataText => LogData ? "Deactivate" : "Activate";

        public bool LogData
        {
            // Backed by the static App.DebugLog flag, so the value is shared with the rest of the
            // app and outlives this page model; LogDataText is re-raised because its text is
            // derived from this value.
            get => App.DebugLog; set
            {
                if (App.DebugLog != value)
                {
                    App.DebugLog = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(LogDataText));
                }
            }
        }
        private async System.Threading.Tasks.Task Reload()
        {
            await DebugLog.LoadLogAsync();
            // Sorted by TimeStamp descending so the latest entry comes first; OrderByDescending is
            // deferred, so the sort runs when the view enumerates Log.
            Log = DebugLog?.Log.OrderByDescending(x => x.TimeStamp);
        }

        private Command refresh;
        private bool isBusy;

        /// <summary>
        /// The can-execute check reads isBusy, which is true while Reload runs; the finally resets
        /// it even if loading throws.
        /// </summary>
        public ICommand Refresh => refresh ?? (refresh = new Command(async (o) =>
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

        public bool IsBusy
        {
            get => isBusy; set
            {
                isBusy = value;
                RaisePropertyChanged();
            }
        }
    }
}
