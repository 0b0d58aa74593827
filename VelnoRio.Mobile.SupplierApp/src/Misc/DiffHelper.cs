/*
 * Builds SynchronizationHistory records that describe how properties and tasks changed. The diff
 * methods pair each incoming item with its stored counterpart by id, ask CompareTo for a change
 * log, and keep only items that return one. The task variants also look up the task's property
 * through DataAccessManager to fill PropertyRef. AddTask and UnassignedTask build records without
 * a change log through one shared builder. Task here is the app's own task type, not
 * System.Threading.Tasks.Task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelnoRio.Mobile.SupplierApp.Services;

namespace VelnoRio.Mobile.SupplierApp.Misc
{
    public static class DiffHelper
    {
        private const string DiffString = "{0} -> {1}";

        /// <summary>
        /// Records a field change in dict as "old -&gt; new" when the two values differ. Two nulls
        /// add nothing, a null on one side counts as a change, and otherwise Equals decides. For
        /// example, 3 and 5 add "3 -&gt; 5", and null and "x" add " -&gt; x" because string.Format
        /// prints null as empty. Dictionary.Add throws if FieldName is already present, so each
        /// field may be compared only once per dictionary.
        /// </summary>
        public static void Compare(object obj1, object obj2, string FieldName, Dictionary<string, string> dict)
        {
            if (obj1 != null ? !obj1.Equals(obj2) : obj2 != null)
                dict.Add(FieldName, string.Format(DiffString, obj1, obj2));
        }

        /// <summary>
        /// Returns one UPDATED_PROPERTY record for each incoming property whose CompareTo against
        /// the stored copy with the same PropertyId returns a non-null log. The house reference
        /// serves as both the object id and the property reference.
        /// </summary>
        public static IEnumerable<SynchronizationHistory> DiffUpdateProperties(IEnumerable<Property> properties, IEnumerable<Property> propertiesToUpdate)
        {
            var diffList = new List<SynchronizationHistory>();

            foreach (var prop in propertiesToUpdate)
            {
                var old = properties.FirstOrDefault(x => x.PropertyId == prop.PropertyId);
                var diff = old.CompareTo(prop);

                if (diff != null)
                {
                    diffList.Add(new SynchronizationHistory { ObjectId = prop.HouseRefNo, PropertyRef = prop.HouseRefNo, Description = "UPDATED_PROPERTY", ChangeLog = diff, TimeStamp = DateTime.Now });
                }

            }

            return diffList;
        }

        /// <summary>
        /// Converts each incoming task information item into a Task and passes the result to the
        /// Task overload.
        /// </summary>
        public static async Task<IEnumerable<SynchronizationHistory>> DiffUpdateTasks(IEnumerable<Task> tasks, IEnumerable<PropertyEventTaskInformation> tasksToUpdate, DataAccessManager connection, CancellationToken token)
        {
            return await DiffUpdateTasks(tasks, tasksToUpdate.Select(x => new Task(x)), connection, token);
        }

        /// <summary>
        /// Runs one property query per incoming task, each awaited in turn, so the cost grows with
        /// the number of updated tasks.
        /// </summary>
        public static async Task<IEnumerable<SynchronizationHistory>> DiffUpdateTasks(IEnumerable<Task> tasks, IEnumerable<Task> tasksToUpdate, DataAccessManager connection,CancellationToken token)
        {
            var diffList = new List<SynchronizationHistory>();

            foreach (var task in tasksToUpdate)
            {
                var prop = (await connection.SelectAsync<Property>(token, p => p.PropertyId == task.PropertyId)).FirstOrDefault();

                // Matches the stored task by EventId; if several share an EventId, the first match
                // is used.
                var old = tasks.FirstOrDefault(x => x.EventId == task.EventId);

                var diff = old.CompareTo(task);

                if (diff != null)
                {
                    // Uses the task's status time when it is set and is not DateTime.MinValue;
                    // otherwise uses the current local time.
                    var timestamp = DateTime.Now;
                    if (task.TaskStatusDateTime != null && task.TaskStatusDateTime != DateTime.MinValue)
                        timestamp = (DateTime)task.TaskStatusDateTime;

                    diffList.Add(new SynchronizationHistory
                    {
                        ObjectId = task.EventId.ToString(),
                        Description = "UPDATED_TASK",
                        TaskDescription = task.TaskDescription,
                        PropertyRef = prop?.HouseRefNo,
                        ChangeLog = diff,
                        TimeStamp = timestamp
                    }
                    );
                }
            }

            return diffList;
        }

        public static async Task<SynchronizationHistory> AddTask(PropertyEventTaskInformation propTask, DataAccessManager connection, CancellationToken token)
        {
            return await AddTask(new Task(propTask), connection, token);
        }

        public static async Task<SynchronizationHistory> AddTask(Task task, DataAccessManager connection, CancellationToken token)
        {
            return await TaskToHistory(task, "ASSIGNED", connection, token);
        }
        public static async Task<SynchronizationHistory> UnassignedTask(Task task, DataAccessManager connection, CancellationToken token)
        {
            return await TaskToHistory(task, "UNASSIGNED", connection, token);
        }
        /// <summary>
        /// Builds a record whose Description joins the event type with "_TASK", so "ASSIGNED" gives
        /// "ASSIGNED_TASK". PropertyRef is null when no property matches the task's PropertyId.
        /// </summary>
        private static async Task<SynchronizationHistory> TaskToHistory(Task task, string eventType, DataAccessManager connection, CancellationToken token)
        {
            var prop = (await connection.SelectAsync<Property>(token, p => p.PropertyId == task.PropertyId)).FirstOrDefault();
            var timestamp = DateTime.Now;
            if (task.TaskStatusDateTime != null && task.TaskStatusDateTime != DateTime.MinValue)
                timestamp = (DateTime)task.TaskStatusDateTime;


            return new SynchronizationHistory
            {
                ObjectId = task.EventId.ToString(),
                Description = $"{eventType}_TASK",
                TaskDescription = task.TaskDescription,
                PropertyRef = prop?.HouseRefNo,
                TimeStamp = timestamp
            };
        }
    }
}
