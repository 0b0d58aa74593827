/*
 * Builds lists of tasks paired with their properties, one for an active view and one for an
 * archived view. Both public methods use midnight today as the split date and pass a predicate to
 * GetTaskWithProperties. That method loads all properties and the tasks assigned in the last
 * month, applies the predicate, and joins each task to its property by PropertyId. A task finished
 * or rejected before today goes to the archive, and every other task stays active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class TaskDataHelper
    {
        private readonly DataAccessManager dataAccessManager;

        public TaskDataHelper(DataAccessManager dataAccessManager)
        {
            this.dataAccessManager = dataAccessManager;
        }

        public async Task<IEnumerable<Tuple<Task, Property>>> GetActiveTaskWithProperties()
        {
            DateTime splitDate = DateTime.Now.Date;

            return await GetTaskWithProperties(tasks =>
                tasks?.Where(t => IsTaskRelevant(splitDate, t)));
        }

        /// <summary>
        /// Drops only tasks that are Rejected or Done with a status time before midnight today, so
        /// a Done task with no status time, or one finished earlier today, stays active.
        /// </summary>
        private static bool IsTaskRelevant(DateTime splitDate, Task t)
        {
            if (t.TaskStatus == TaskStatus.Rejected || t.TaskStatus == TaskStatus.Done)
                if (t.TaskStatusDateTime != null && t.TaskStatusDateTime.Value < splitDate)
                    return false;
            return true;
        }

        public async Task<IEnumerable<Tuple<Task, Property>>> GetArchivedTaskWithProperties()
        {
            DateTime splitDate = DateTime.Now.Date;

            return await GetTaskWithProperties(tasks =>
                tasks?.Where(t => IsTaskArchived(splitDate, t)));
        }

        /// <summary>
        /// Exact complement of IsTaskRelevant: a task is in exactly one of the two lists for the
        /// same split date.
        /// </summary>
        private static bool IsTaskArchived(DateTime splitDate, Task t)
        {
            if (t.TaskStatus != TaskStatus.Rejected && t.TaskStatus != TaskStatus.Done)
                return false;
            if (t.TaskStatusDateTime == null)
                return false;

            return t.TaskStatusDateTime.Value < splitDate;
        }

        private async Task<IEnumerable<Tuple<Task, Property>>> GetTaskWithProperties(Func<IEnumerable<Task>, IEnumerable<Task>> filter)
        {
            // Tasks assigned earlier than one month before today are never fetched, so neither
            // list shows them whatever their status.
            DateTime cutoffDate = DateTime.Today.AddMonths(-1);

            List<Property> properties = await dataAccessManager.SelectPropertiesAsync(CancellationToken.None, null);
            var query = await dataAccessManager.SelectAsync<Task, DateTime>(CancellationToken.None, t => t.AssignedDate >= cutoffDate, t => t.AssignedDate);
            var tasks = filter(query).ToList();
            
            if (properties == null)
                return null;

            // Keyed by PropertyId for the join below; a duplicate PropertyId makes ToDictionary
            // throw, and tasks whose property is absent are left out of the result.
            Dictionary<Guid, Property> propertyViewModels = properties.ToDictionary(p => p.PropertyId, p => p);

            // return Tuples with task and the matching property
            return from t in tasks
                   where propertyViewModels.ContainsKey(t.PropertyId)
                   select Tuple.Create(t, propertyViewModels[t.PropertyId]);
        }
    }
}
