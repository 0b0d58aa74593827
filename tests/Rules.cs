/*
 * Tests the task list split and the change log against a real SQLite file in the temp folder,
 * without the device. The test class itself is the ISQLite that opens that file and the
 * ICrashReporting that collects reported exceptions. Both are registered in FreshIOC before
 * DataAccessManager is built, so each test can end by asserting that no errors were reported. The
 * assembly attribute below turns off parallel tests for the whole assembly, so FreshIOC
 * registrations and Device's fixed server port are never in use by two tests at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FreshMvvm;
using SQLite;
using VelnoRio.Mobile.SupplierApp;
using VelnoRio.Mobile.SupplierApp.Misc;
using VelnoRio.Mobile.SupplierApp.Services;
using Xunit;
using Task = VelnoRio.Mobile.SupplierApp.Task;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The rules the jobs rest on, on a real SQLite file without the device.
    /// </summary>
    public class Rules : ISQLite, ICrashReporting
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty database file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), $"velnorio-{Guid.NewGuid():N}.db3");
        private readonly List<Exception> errors = new List<Exception>();
        private readonly DataAccessManager data;

        public Rules()
        {
            FreshIOC.Container.Register<ICrashReporting>(this);
            FreshIOC.Container.Register<IDeviceLogger>(null);
            data = new DataAccessManager(this);
        }

        /// <summary>
        /// Each call opens a new async connection to the same file.
        /// </summary>
        public SQLiteAsyncConnection GetConnection() => new SQLiteAsyncConnection(file);

        void ICrashReporting.Log(string comment) { }

        void ICrashReporting.Report(Exception e) => errors.Add(e);

        /// <summary>
        /// Each house gets a new PropertyId, so a task on House("gone") points at a house never
        /// inserted.
        /// </summary>
        private static Property House(string houseRef) => new Property { PropertyId = Guid.NewGuid(), HouseRefNo = houseRef, Area = "North" };

        private static Task Job(Property house, int eventId, TaskStatus status, DateTime assigned, DateTime? statusDate) =>
            new Task { EventId = eventId, PropertyId = house.PropertyId, TaskStatus = status, AssignedDate = assigned, TaskStatusDateTime = statusDate, TaskName = "Clean " + eventId };

        [Fact]
        public async System.Threading.Tasks.Task TaskListSplitsActiveFromArchivedTasks()
        {
            var today = DateTime.Today;
            var house = House("H1");
            await data.InsertObjectAsync(house, CancellationToken.None);
            // The cast picks the InsertObjectAsync overload for IHasAutoIncrementValue. Task 7's
            // house is never stored.
            foreach (var task in new[]
            {
                Job(house, 1, TaskStatus.Done, today.AddDays(-1), today.AddDays(-1).AddHours(12)),
                Job(house, 2, TaskStatus.Rejected, today.AddDays(-2), today.AddDays(-2)),
                Job(house, 3, TaskStatus.Done, today, today.AddHours(8)),
                Job(house, 4, TaskStatus.Rejected, today.AddDays(1), null),
                Job(house, 5, TaskStatus.Committed, today.AddDays(2), null),
                Job(house, 6, TaskStatus.Done, today.AddMonths(-2), today.AddMonths(-2)),
                Job(House("gone"), 7, TaskStatus.Accepted, today, null)
            })
                await data.InsertObjectAsync((IHasAutoIncrementValue)task, CancellationToken.None);

            var helper = new TaskDataHelper(data);
            var active = (await helper.GetActiveTaskWithProperties()).Select(t => t.Item1.EventId);
            var archived = (await helper.GetArchivedTaskWithProperties()).Select(t => t.Item1.EventId);

            // The test expects the task done today and the later tasks 3, 4 and 5 to stay active
            // whatever their status. Tasks done or rejected on earlier days are archived, the
            // older first (2 then 1). Task 6, two months old, and task 7, without a stored house,
            // appear in neither list. Active order is not checked; archived order is.
            Assert.Equal(new[] { 3, 4, 5 }, active.OrderBy(i => i));
            Assert.Equal(new[] { 2, 1 }, archived);
            Assert.Empty(errors);
        }

        [Fact]
        public async System.Threading.Tasks.Task ChangeSetsNameTheHouseAndTheChangedFields()
        {
            var house = House("H7");
            await data.InsertObjectAsync(house, CancellationToken.None);
            var old = Job(house, 9, TaskStatus.Committed, DateTime.Today, null);
            var updated = Job(house, 9, TaskStatus.Accepted, DateTime.Today, DateTime.Now);
            var moved = new Property { PropertyId = house.PropertyId, HouseRefNo = "H7", Area = "South" };

            // One change set for the task. Its expected Changes text names only TaskStatus,
            // although TaskStatusDateTime also differs (null against now).
            var taskChange = (await DiffHelper.DiffUpdateTasks(new[] { old }, new[] { updated }, data, CancellationToken.None)).Single();
            var houseChange = DiffHelper.DiffUpdateProperties(new[] { house }, new[] { moved }).Single();
            // Both change sets are stored together, and the history is expected back in the same
            // order, task first.
            await data.AdvancedInsertAllAsync(new[] { taskChange, houseChange }, CancellationToken.None);
            var history = (await data.GetChangeLog(CancellationToken.None)).Select(h => new TaskHistoryEntryViewModel(h)).ToList();

            Assert.Equal("TaskStatus: Committed -> Accepted", history[0].Changes);
            Assert.Equal("Task Clean 9 at H7 updated", history[0].Title);
            Assert.Equal("Area: North -> South", history[1].Changes);
            Assert.Equal("House H7 updated", history[1].Title);
            // Comparing a house with itself must give no change set.
            Assert.Empty(DiffHelper.DiffUpdateProperties(new[] { house }, new[] { house }));
            Assert.Empty(errors);
        }
    }
}
