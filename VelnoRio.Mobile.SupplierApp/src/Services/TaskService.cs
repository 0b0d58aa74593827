/*
 * Fronts task data and archive synchronization. The two getters and Refresh pass straight through
 * to TaskDataHelper and ServiceAgent. SyncArchiveTask asks the server for archived event data in a
 * window from one month back to three months ahead, and sends along the last stored archive
 * timestamp. A single-slot semaphore keeps archive syncs from overlapping, and the timestamp kept
 * in the settings store carries over from one sync to the next.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class TaskService
    {
        private readonly ServiceAgent serviceAgent;
        private readonly TaskDataHelper taskDataHelper;
        private readonly ISettingsStore settingsStore;
        private readonly string archivedEndpoint = "api/tasks/GetArchivedPropertyEventInformationForUser/";
        /// <summary>
        /// Has a single slot, so at most one SyncArchiveTask runs at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public TaskService(TaskDataHelper taskDataHelper, ServiceAgent serviceAgent, ISettingsStore settingsStore)
        {
            this.taskDataHelper = taskDataHelper;
            this.serviceAgent = serviceAgent;
            this.settingsStore = settingsStore;
        }

        public async Task<IEnumerable<Tuple<Task, Property>>> GetActiveTaskWithProperties()
        {
            return await taskDataHelper.GetActiveTaskWithProperties();
        }

        public async Task<IEnumerable<Tuple<Task, Property>>> GetArchivedTaskWithProperties()
        {
            return await taskDataHelper.GetArchivedTaskWithProperties();
        }

        /// <summary>
        /// The return type is fully qualified because plain Task in this namespace names the task
        /// entity, as in the tuples above.
        /// </summary>
        public async System.Threading.Tasks.Task Refresh()
        {
            await serviceAgent.SynchronizeAsync();
        }

        public async System.Threading.Tasks.Task SyncArchiveTask()
        {
            // Waits up to one second for the slot; if another sync still holds it, this call
            // returns without doing anything and without an error.
            if (await semaphore.WaitAsync(1000))
            {
                try
                {
                    CancellationTokenSource cts = new CancellationTokenSource();
                    SynchronizationDoneMessageArgs messageArgs = new SynchronizationDoneMessageArgs();

                    // data up to three months ahead will be fetched
                    int offsetInMonths = 3;

                    // The dates are sent as midnight values in the sortable "s" pattern
                    // (year-month-day, then T and hour:minute:second).
                    KeyValuePair<string, string>[] queryParams = new[] {
                        new KeyValuePair<string, string>("startDate", DateTime.Now.Date.AddMonths(-1).ToString("s")),
                        new KeyValuePair<string, string>("endDate", DateTime.Now.Date.AddMonths(offsetInMonths).ToString("s")),
                        new KeyValuePair<string, string>("timeStamp", GetLastArchivedTimeStamp())
                    };

                    GetPropertyEventInformationForUserResponse result = await serviceAgent.ExchangeWithServer<GetPropertyEventInformationForUserResponse>(null,
                       archivedEndpoint, HttpMethod.Get, 1, queryParams);

                    // The stored timestamp changes only on a nonzero server timestamp, and it is
                    // saved after the result is handled, so a failure in handling fetches it again.
                    if (result != null && result.Timestamp != 0)
                    {
                        await serviceAgent.HandlePropertyEventResult(result, messageArgs, cts);
                        SetLastArchivedTimeStamp(result.Timestamp);
                        serviceAgent.NotifySyncOfArchiveDone(messageArgs);
                    }
                }
                finally
                {
                    // Released in finally so that a failed request or handler does not leave later
                    // syncs waiting out their one-second timeout.
                    semaphore.Release();
                }
            }
        }

        private void SetLastArchivedTimeStamp(long timeStamp)
        {
            settingsStore.SetLastArchivedTimeStamp(timeStamp+"");
        }

        private string GetLastArchivedTimeStamp()
        {
            string timeStamp = settingsStore.GetLastArchivedTimeStamp();

            // Sends "0" whenever the store returns null or an empty string.
            return string.IsNullOrEmpty(timeStamp) ? "0" : timeStamp;
                
        }

        public ServiceAgent GetServiceAgent => serviceAgent;
    }


}
