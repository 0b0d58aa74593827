/*
 * Wraps the data access layer for the debug log page. LoadLogAsync fetches LogEntry records into
 * Log, and ClearLogAsync clears them using a lazily created cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelnoRio.Mobile.SupplierApp.Services;

namespace VelnoRio.Mobile.SupplierApp
{
    public class DebugLogPageViewModel : BaseViewModel
    {
        private DataAccessManager _dataAccessManager;

        public DebugLogPageViewModel(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        private CancellationTokenSource _cancellationSource;
        /// <summary>
        /// The source is created on first read and reused afterwards, so every clear call passes
        /// the same token.
        /// </summary>
        private CancellationToken _cancellationToken
        {
            get
            {
                _cancellationSource = _cancellationSource ?? new CancellationTokenSource();
                return _cancellationSource.Token;
            }
        }

        public IEnumerable<LogEntry> Log { get; private set; }

        public async System.Threading.Tasks.Task LoadLogAsync()
        {
            // Log stays null until the first call completes, and each call replaces it rather than
            // merging.
            Log = await _dataAccessManager.SelectObjectAsync<LogEntry>(null);
        }

        public async System.Threading.Tasks.Task ClearLogAsync()
        {
            await _dataAccessManager.ClearAsync<LogEntry>(_cancellationToken);
        }
    }
}
