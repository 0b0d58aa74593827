/*
 * Keeps the app's local SQLite store behind one shared connection: it creates the entity tables on
 * first use, queries them, and inserts, updates and deletes rows. Most operations pass their
 * database work as a delegate to ExecAsync. ExecAsync holds a static semaphore, runs
 * InitializeAsync lazily, then runs the delegate and turns any exception into a crash report plus
 * a default result. InitializeAsync probes the existing schema through CheckLatestChange and may
 * drop and recreate all fourteen tables. The semaphore is not reentrant, so a delegate running
 * under ExecAsync must not call another ExecAsync-based method of this class.
 */
using FreshMvvm;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class DataAccessManager
    {
        // Handle one operation per connection.
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Static and reassigned by each constructor call, so the most recently created instance
        /// decides the connection all instances use.
        /// </summary>
        private static SQLiteAsyncConnection _connection;

        /// <summary>
        /// Per instance, unlike the connection: each new instance re-checks the schema on its first
        /// ExecAsync call.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Nothing sets this to true, so the table dump in ExecAsync's finally block does
        /// not run unless this flag is changed.
        /// </summary>
        private bool _writeTableToLog;
        private ISQLite _sqlite;
        public DataAccessManager(ISQLite sqlite)
        {
            _sqlite = sqlite;
            _connection = GetConnection();
        }

        /// <summary>
        /// Dumps the Property, Consumption and ConsumptionPeriod tables to the device log. It reads
        /// through SelectAsync, which needs the semaphore to be free, so ExecAsync calls it only
        /// after releasing the semaphore.
        /// </summary>
        private async System.Threading.Tasks.Task WriteTableToLog(CancellationToken cancellationToken)
        {

            var consumptionPeriod = await SelectAsync<ConsumptionPeriod>(cancellationToken);
            var consumption = await SelectAsync<Consumption>(cancellationToken);
            var property = await SelectAsync<Property>(cancellationToken);

            WriteToLog(property, "property");
            WriteToLog(consumption, "consumption");
            WriteToLog(consumptionPeriod, "consumptionPeriod");

        }
        private void WriteToLog(IEnumerable<object> objs, string name)
        {
            int count = 0;
            foreach (var obj in objs)
            {
                // The index is zero based while the total comes from Count(), so three rows log as
                // 0/3, 1/3 and 2/3; Count() enumerates objs again for each row.
                FreshIOC.Container.Resolve<IDeviceLogger>().Log("\t" + name + "\t" + count.ToString() + "/" + objs.Count().ToString() + "\t" + obj.ToString());
                count++;
            }
        }
        internal async System.Threading.Tasks.Task DeleteConsumptionPeriodsAsync(Guid consumptionId, CancellationToken cancellationToken)
        {
            // Removes the periods of one consumption with a single parameterized DELETE; a
            // consumption without periods deletes nothing and is not an error.
            await ExecAsync(cancellationToken,
                async () =>
                {
                    await _connection.ExecuteAsync("DELETE FROM [ConsumptionPeriod] WHERE [ConsumptionId] = ?", consumptionId);
                });
        }
        internal async System.Threading.Tasks.Task DeleteConsumptionPeriodsAsync(List<Consumption> consumptions, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken,
                async () =>
                {
                    await DeleteConsumptionPeriodsAsyncInternal(consumptions, cancellationToken);
                });
        }

        /// <summary>
        /// Issues one DELETE per consumption, all inside the single ExecAsync call that invoked it;
        /// an empty list runs no statement.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteConsumptionPeriodsAsyncInternal(List<Consumption> consumptions, CancellationToken cancellationToken)
        {
            foreach (var c in consumptions)
            {
                await _connection.ExecuteAsync("DELETE FROM [ConsumptionPeriod] WHERE [ConsumptionId] = ?", c.Id);
            }
        }
        internal async System.Threading.Tasks.Task DeleteAsync(Task existingTask, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                // Child rows in TaskStep and TaskConsumptionMeterReading, linked by TaskLocalId,
                // are removed before the Task row itself, each as a separate statement.
                await _connection.ExecuteAsync("DELETE FROM [TaskStep] WHERE [TaskLocalId] = ?", existingTask.LocalId);
                await _connection.ExecuteAsync("DELETE FROM [TaskConsumptionMeterReading] WHERE [TaskLocalId] = ?", existingTask.LocalId);
                await _connection.DeleteAsync(existingTask);
            });
        }
        internal async System.Threading.Tasks.Task DeleteAsync(object obj, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                // The row count returned by the connection feeds the generic ExecAsync and is then
                // discarded by this method's result-less signature.
                return await _connection.DeleteAsync(obj);
            });
        }

        public async System.Threading.Tasks.Task DeleteTaskStepAsync(TaskStep taskStep, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                return await _connection.DeleteAsync(taskStep);
            });
        }

        private async System.Threading.Tasks.Task ExecAsync(CancellationToken cancellationToken, Func<System.Threading.Tasks.Task> action)
        {
            // Adapts a result-less delegate to the generic ExecAsync so both share the same
            // locking, initialization and error handling; the returned 42 is discarded.
            await ExecAsync(cancellationToken, async () => { await action(); return 42; });
        }

        /// <summary>
        /// False until InitializeAsync finishes creating or confirming the schema, and false again
        /// while InitializeAsync is rebuilding it.
        /// </summary>
        internal bool IsInitialized
        {
            get
            {
                return _initialized;
            }
        }

        private async Task<T> ExecAsync<T>(CancellationToken cancellationToken, Func<Task<T>> func)
        {
            // The token is not passed to WaitAsync, so cancellation is only observed once the
            // semaphore is held, both before and after lazy initialization.
            await _semaphore.WaitAsync();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!_initialized)
                    await InitializeAsync();

                cancellationToken.ThrowIfCancellationRequested();
                return await func();
            }
            catch (Exception ex)
            {
                // Every exception, including OperationCanceledException from the token checks, is
                // reported and swallowed. Callers therefore get default(T) instead of an
                // exception: null for lists and objects, 0 for counts and timestamps.
                FreshIOC.Container.Resolve<ICrashReporting>().Report(ex);
                return default;
            }
            finally
            {
                // Released before the optional dump because WriteTableToLog itself goes through
                // ExecAsync; holding the semaphore across that call would block on it.
                _semaphore.Release();
                if (_writeTableToLog)
                {
                    // Cleared before dumping so the dump's own ExecAsync calls don't start another
                    // dump.
                    _writeTableToLog = false;
                    await WriteTableToLog(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Reads the rows of T directly from the connection, outside ExecAsync, so no semaphore is
        /// taken, no lazy initialization runs and exceptions reach the caller.
        /// </summary>
        public async Task<List<T>> Dump<T>() where T : new()
        {
            return await _connection.Table<T>().ToListAsync();
        }

        private async Task<int> GetAutoIncrementValue()
        {
            // last_insert_rowid() reports the most recent insert on this connection. Callers run
            // it right after their own insert while holding the semaphore, so no other insert made
            // through ExecAsync can come in between.
            return await _connection.ExecuteScalarAsync<int>("SELECT last_insert_rowid()");
        }

        internal async Task<int> GetTaskCount(TaskStatus taskStatus, CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () =>
            {
                // The status is bound as a parameter. The result is 0 both when no task has that
                // status and when the query fails or is cancelled.
                return await _connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [Task] " + "WHERE [TaskStatus] = ?", taskStatus);
            });
        }

        SQLiteAsyncConnection GetConnection()
        {
            return _sqlite.GetConnection();
        }

        public async Task<List<Property>> GetPropertiesAsync(CancellationToken cancellationToken)
        {
            // The Property query object is built immediately from _connection; only its
            // ToListAsync runs under the semaphore, after initialization.
            return await ExecAsync(cancellationToken, _connection.Table<Property>().ToListAsync);
        }

        public async Task<long> GetTimestampAsync(CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () =>
            {
                var result = await _connection.Table<TimestampContainer>().FirstOrDefaultAsync();
                // A missing TimestampContainer row yields 0, and so do failures, since ExecAsync's
                // default for long is also 0.
                return result?.Timestamp ?? 0;
            });
        }

        private async Task<bool> TableExists(string tableName, SQLiteAsyncConnection connection)
        {
            // Filtering on type 'table' keeps an index or view with the same name from counting as
            // the table.
            int count = await connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM [sqlite_master] WHERE type = 'table' AND name = ?", tableName);
            return count > 0;
        }

        /// <summary>
        /// If the Task table exists and a test write to LogEntry succeeds, the schema is kept. If
        /// the write finds an outdated schema, every table is dropped and recreated, which discards
        /// all local data. It must be called with the semaphore held.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeAsync()
        {
            FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"before check InitializeAsync START");
            // Only the Task table serves as the marker that a schema exists; if it is missing,
            // creation proceeds without dropping the other tables.
            if (await TableExists("Task", _connection))
            {
                _initialized = true;
                // Returning here keeps the existing tables and their data.
                if (await CheckLatestChange())
                {
                    return;
                }
                _initialized = false;
                // Dropping first means each table is created afresh by the step below rather than
                // kept in its outdated form.
                await DropTablesAsync();

            }

            FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"InitializeAsync START");

            // The fourteen CreateTableAsync calls are started together and awaited as a group.
            // This list must stay in step with DropTablesAsync so that a reset removes and
            // restores the same tables.
            await System.Threading.Tasks.Task.WhenAll(
                _connection.CreateTableAsync<ConsumptionPeriod>(),
                _connection.CreateTableAsync<Consumption>(),
                _connection.CreateTableAsync<LanguageContent>(),
                _connection.CreateTableAsync<Property>(),
                _connection.CreateTableAsync<PropertyNote>(),
                _connection.CreateTableAsync<Task>(),
                _connection.CreateTableAsync<TaskConsumptionMeterReading>(),
                _connection.CreateTableAsync<TaskStep>(),
                _connection.CreateTableAsync<TimestampContainer>(),
                _connection.CreateTableAsync<EventNote>(),
                _connection.CreateTableAsync<EventNoteImage>(),
                _connection.CreateTableAsync<SynchronizationHistory>(),
                _connection.CreateTableAsync<PropertyPicture>(),
                _connection.CreateTableAsync<LogEntry>());

            _initialized = true;
            FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"InitializeAsync END");
        }

        public async System.Threading.Tasks.Task ResetAsync()
        {

            FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"ResetAsync Start - Wait for access");
            // Takes the semaphore directly rather than through ExecAsync because InitializeAsync
            // expects it to be held. Unlike ExecAsync, this method lets exceptions propagate to
            // the caller and takes no token.
            await _semaphore.WaitAsync();

            try
            {
                FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"ResetAsync - Got access");
                // With Task dropped, the following InitializeAsync skips the schema probe and
                // creates all tables empty.
                await DropTablesAsync();
                FreshIOC.Container.Resolve<IDeviceLogger>()?.Log($"ResetAsync END {_initialized}");
                await InitializeAsync();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Drops, one at a time, the same fourteen tables that InitializeAsync creates, losing
        /// their local data.
        /// </summary>
        private async System.Threading.Tasks.Task DropTablesAsync()
        {
            await _connection.DropTableAsync<ConsumptionPeriod>();
            await _connection.DropTableAsync<Consumption>();
            await _connection.DropTableAsync<LanguageContent>();
            await _connection.DropTableAsync<Property>();
            await _connection.DropTableAsync<PropertyNote>();
            await _connection.DropTableAsync<Task>();
            await _connection.DropTableAsync<TaskConsumptionMeterReading>();
            await _connection.DropTableAsync<TaskStep>();
            await _connection.DropTableAsync<TimestampContainer>();
            await _connection.DropTableAsync<EventNote>();
            await _connection.DropTableAsync<EventNoteImage>();
            await _connection.DropTableAsync<SynchronizationHistory>();
            await _connection.DropTableAsync<PropertyPicture>();
            await _connection.DropTableAsync<LogEntry>();
        }

        /// <summary>
        /// Probes the LogEntry schema with an insert followed by a delete of a blank row. A schema
        /// error, such as a missing table or column, returns false and triggers a full rebuild;
        /// other failures, such as a busy database, are thrown.
        /// </summary>
        private async Task<bool> CheckLatestChange()
        {

            // The empty strings and the current time only have to satisfy LogEntry's columns. The
            // row is deleted straight after it is inserted, so a successful probe leaves no probe
            // row behind.
            var probeEntry = new LogEntry();
            probeEntry.Type = "";
            probeEntry.TimeStamp = DateTime.Now;
            probeEntry.Data = "";
            try
            {
                await _connection.InsertAsync(probeEntry);
                await _connection.DeleteAsync(probeEntry);
            }
            catch (SQLiteException ex) when (ex.Result == SQLite3.Result.Error)
            {
                return false;
            }

            return true;

        }

        public async System.Threading.Tasks.Task InsertObjectAsync(object obj, CancellationToken cancellationToken)
        {
            // Chosen when the argument's static type is not IHasAutoIncrementValue; this overload
            // does not read last_insert_rowid back into the object.
            await ExecAsync(cancellationToken, async () => await _connection.InsertAsync(obj));
        }
        public async System.Threading.Tasks.Task InsertAllAsync(IEnumerable<object> items, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () => await _connection.InsertAllAsync(items));
        }
        public async System.Threading.Tasks.Task UpdateAllAsync(IEnumerable<object> items, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () => await _connection.UpdateAllAsync(items));
        }

        public async System.Threading.Tasks.Task DeleteAllAsync(IEnumerable<object> items, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () => await DeleteAllAsyncInternal(items, cancellationToken));
        }

        private async System.Threading.Tasks.Task DeleteAllAsyncInternal(IEnumerable<object> items, CancellationToken cancellationToken)
        {
            // All deletes are started at once and awaited together; an empty sequence completes
            // without touching the database.
            await System.Threading.Tasks.Task.WhenAll(items.Select(i => _connection.DeleteAsync(i)));
        }

        public async System.Threading.Tasks.Task ClearAsync<T>(CancellationToken cancellationToken) where T : new()
        {
            // Recreates table T empty, bypassing ExecAsync: the semaphore is not taken, the token
            // is not checked and errors reach the caller.
            await _connection.DropTableAsync<T>();
            await _connection.CreateTableAsync<T>();
        }

        public async System.Threading.Tasks.Task InsertObjectAsync(IHasAutoIncrementValue obj, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                await _connection.InsertAsync(obj);
                // The new rowid is read inside the same locked delegate as the insert; if the
                // insert gets rowid 42, obj.LocalId becomes 42.
                obj.LocalId = await GetAutoIncrementValue();
            });
        }

        internal async System.Threading.Tasks.Task ProcessPendingTaskUpdatesAsync(Func<List<Task>, List<TaskConsumptionMeterReading>, System.Threading.Tasks.Task> action, CancellationToken cancellationToken)
        {
            // The action runs while the semaphore is held, so it must not call back into this
            // class through ExecAsync.
            await ExecAsync(cancellationToken, async () =>
            {
                // A task is pending when its PendingSynchonizationTimestamp equals its Timestamp.
                // For example, a task with both values at 100 is selected, while one whose
                // Timestamp has moved on to 105 is not.
                List<Task> pendingTaskUpdates = await _connection.Table<Task>().Where(t => t.PendingSynchonizationTimestamp == t.Timestamp).ToListAsync();
                var consumptionMeterReadings = await _connection.Table<TaskConsumptionMeterReading>().ToListAsync();
                // Readings are loaded in full and filtered in memory to those whose TaskLocalId
                // belongs to a pending task; with pending tasks 3 and 7, a reading for task 5 is
                // dropped.
                consumptionMeterReadings = consumptionMeterReadings.Where(r => pendingTaskUpdates.Any(t => t.LocalId == r.TaskLocalId)).ToList();

                // With no pending tasks the action is not called and nothing is updated.
                if (pendingTaskUpdates.Any())
                {

                    await action(pendingTaskUpdates, consumptionMeterReadings);
                    foreach (var task in pendingTaskUpdates)
                    {
                        // Pending markers are cleared only after the action completes. If the
                        // action throws or cancellation stops this loop, the remaining tasks keep
                        // their marker and are selected again next time, while ExecAsync reports
                        // and swallows the exception.
                        cancellationToken.ThrowIfCancellationRequested();
                        task.PendingSynchonizationTimestamp = null;
                        await _connection.UpdateAsync(task);
                    }
                }
            });
        }

        public async Task<IEnumerable<ConsumptionPeriod>> SelectConsumptionPeriodsAsync(CancellationToken cancellationToken, Expression<Func<ConsumptionPeriod, bool>> predicate = null)
        {
            // A null predicate returns all rows. On failure or cancellation the result is null
            // rather than an empty list, as with the other select methods.
            if (predicate == null)
                return await ExecAsync(cancellationToken, async () => await _connection.Table<ConsumptionPeriod>().ToListAsync());
            else
                return await ExecAsync(cancellationToken, async () => await _connection.Table<ConsumptionPeriod>().Where(predicate).ToListAsync());
        }

        public async Task<IEnumerable<Consumption>> SelectConsumptionsAsync(CancellationToken cancellationToken, Expression<Func<Consumption, bool>> predicate = null)
        {
            if (predicate == null)
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Consumption>().ToListAsync());
            else
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Consumption>().Where(predicate).ToListAsync());
        }

        public async Task<List<Property>> SelectPropertiesAsync(CancellationToken cancellationToken, Expression<Func<Property, bool>> predicate = null)
        {

            if (predicate == null)
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Property>().ToListAsync());
            else
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Property>().Where(predicate).ToListAsync());

        }

        public async Task<T> SelectSingleOrDefaultAsync<T>(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken) where T : new()
        {
            // FindAsync with a predicate yields the first matching row or null when none matches;
            // failures also yield null through ExecAsync.
            return await ExecAsync(cancellationToken, async () => await _connection.FindAsync(predicate));
        }

        public async Task<List<Task>> SelectTasksAsync(CancellationToken cancellationToken, Expression<Func<Task, bool>> predicate = null)
        {
            // Rows come back ordered by AssignedDate, whether or not a predicate is given.
            if (predicate == null)
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Task>().OrderBy(t => t.AssignedDate).ToListAsync());
            else
                return await ExecAsync(cancellationToken, async () => await _connection.Table<Task>().Where(predicate).OrderBy(t => t.AssignedDate).ToListAsync());
        }

        public async Task<List<TaskStep>> SelectTaskStepsAsync(CancellationToken cancellationToken, Expression<Func<TaskStep, bool>> predicate = null)
        {
            // Rows come back ordered by SortOrder, whether or not a predicate is given.
            if (predicate == null)
                return await ExecAsync(cancellationToken, async () => await _connection.Table<TaskStep>().OrderBy(t => t.SortOrder).ToListAsync());
            else
                return await ExecAsync(cancellationToken, async () => await _connection.Table<TaskStep>().Where(predicate).OrderBy(t => t.SortOrder).ToListAsync());
        }

        public async Task<List<T>> SelectAsync<T>(CancellationToken cancellationToken, Expression<Func<T, bool>> predicate = null) where T : new()
        {
            return await ExecAsync(cancellationToken, async () =>
            {
                // Builds the query step by step so one path handles both a null and a supplied
                // predicate.
                var query = _connection.Table<T>();
                if (predicate != null)
                    query = query.Where(predicate);
                return await query.ToListAsync();
            });
        }

        public async Task<List<T>> SelectAsync<T, U>(CancellationToken cancellationToken, Expression<Func<T, bool>> predicate, Expression<Func<T, U>> orderBy) where T : new()
        {
            return await ExecAsync(cancellationToken, async () =>
            {
                // Either predicate or orderBy may be null, in which case that step is skipped; the
                // ordering is ascending.
                var query = _connection.Table<T>();
                if (predicate != null)
                    query = query.Where(predicate);
                if (orderBy != null)
                    query = query.OrderBy(orderBy);
                return await query.ToListAsync();
            });
        }
        internal async System.Threading.Tasks.Task SetTimestampAsync(long timestamp, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                // Updates the first TimestampContainer row if there is one, otherwise inserts a
                // new row. Because the semaphore serializes calls, two concurrent calls cannot
                // both find no row and insert twice.
                var existing = await _connection.Table<TimestampContainer>().FirstOrDefaultAsync();
                if (existing != null)
                {
                    existing.Timestamp = timestamp;
                    await _connection.UpdateAsync(existing);
                }
                else
                {
                    existing = new TimestampContainer { Timestamp = timestamp };
                    await _connection.InsertAsync(existing);
                }
            });
        }

        public async Task<int> UpdateObjectAsync(Object obj, CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () => await _connection.UpdateAsync(obj));
        }

        public async Task<List<T>> SelectObjectAsync<T>(Expression<Func<T, bool>> predicate = null) where T : new()
        {
            // Runs with CancellationToken.None, so only a failure ends it early; Insert and Update
            // below do the same.
            if (predicate == null)
                return await ExecAsync(CancellationToken.None, async () => await _connection.Table<T>().ToListAsync());
            else
                return await ExecAsync(CancellationToken.None, async () => await _connection.Table<T>().Where(predicate).ToListAsync());
        }

        public async Task<int> UpdatePropertyAsync(Property property, CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () => await _connection.UpdateAsync(property));
        }

        public async Task<int> UpdateTaskAsync(Task task, CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () => await _connection.UpdateAsync(task));
        }

        public async Task<int> Insert(object obj)
        {
            return await ExecAsync(CancellationToken.None, async () => await _connection.InsertAsync(obj));
        }

        public async Task<int> Update(object obj)
        {
            return await ExecAsync(CancellationToken.None, async () => await _connection.UpdateAsync(obj));
        }

        public async Task<int> UpdateTaskStepAsync(TaskStep taskStep, CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () => await _connection.UpdateAsync(taskStep));
        }

        public async System.Threading.Tasks.Task UpdateTimestampAsync(long timestamp, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                // When no row exists, a new container with PseudoKey 1 is created.
                // InsertOrReplaceAsync then inserts it or replaces the row that has the same
                // primary key.
                var timestampContainer = await _connection.Table<TimestampContainer>().FirstOrDefaultAsync() ?? new TimestampContainer { PseudoKey = 1 };
                timestampContainer.Timestamp = timestamp;
                await _connection.InsertOrReplaceAsync(timestampContainer);
            });
        }

        public async System.Threading.Tasks.Task AdvancedInsertAllAsync(IEnumerable<object> items, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                await _connection.InsertAllWithChildrenAsync(items, recursive: false);
            });
        }

        public async Task<List<SynchronizationHistory>> GetSynchronizationHistoryAsync(CancellationToken cancellationToken)
        {
            return await ExecAsync(cancellationToken, async () =>
            {
                return await _connection.GetAllWithChildrenAsync<SynchronizationHistory>(recursive: false);

            });
        }

        public async System.Threading.Tasks.Task RemoveHistoricSynchronizationDataAsync(DateTime expirationDate, CancellationToken cancellationToken)
        {
            await ExecAsync(cancellationToken, async () =>
            {
                var historyEntries = await _connection.GetAllWithChildrenAsync<SynchronizationHistory>(recursive: false);
                // Entries are filtered in memory; the test is strictly less than, so an entry
                // stamped exactly at expirationDate is kept. Only the LocalId keys are passed on,
                // cast to object for DeleteAllIdsAsync.
                var entriesToRemove = historyEntries.Where(x => x.TimeStamp < expirationDate).Select(x => (object)x.LocalId);

                await _connection.DeleteAllIdsAsync<SynchronizationHistory>(entriesToRemove);
            });
        }

        public async Task<List<SynchronizationHistory>> GetChangeLog(CancellationToken cancellationToken)
        {
            // Prunes before reading: entries stamped before midnight one calendar month ago are
            // deleted first. The prune and the read are separate ExecAsync calls, so other
            // operations may run between them.
            await RemoveHistoricSynchronizationDataAsync(DateTime.Today.AddMonths(-1), cancellationToken);
            return await GetSynchronizationHistoryAsync(cancellationToken);
        }

        public async Task<List<PropertyPicture>> GetPropertyImagesAsync(Guid propertyId, CancellationToken cancellationToken)
        {
            // Fetches only the pictures of the given property; a property without pictures yields
            // an empty list, and a failure yields null.
            return await ExecAsync(cancellationToken, async () => await _connection.Table<PropertyPicture>().Where(x => x.PropertyId == propertyId).ToListAsync());
        }
    }
}
