/*
 * Fetches the change log through DataAccessManager and keeps it in History. The page model reads
 * History after awaiting LoadHistoryAsync.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Services;

    public class TaskHistoryViewModel : BaseViewModel
    {
        private DataAccessManager _dataAccessManager;

        public TaskHistoryViewModel(DataAccessManager dataAccessManager)
        {
            _dataAccessManager = dataAccessManager;
        }

        private CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Creates the cancellation source on first access and then reuses it, so every load passes
        /// a token from the same source.
        /// </summary>
        private CancellationToken _cancellationToken
        {
            get
            {
                _cancellationSource = _cancellationSource ?? new CancellationTokenSource();

                return _cancellationSource.Token;
            }
        }  

        public async System.Threading.Tasks.Task LoadHistoryAsync()
        {
            this.History = await this._dataAccessManager.GetChangeLog(_cancellationToken);
        }

        public IEnumerable<SynchronizationHistory> History { get; private set; }
    }
}
