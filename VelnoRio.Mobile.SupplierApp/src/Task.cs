/*
 * Stores a task on a property as a SQLite row copied from PropertyEventTaskInformation. Equals
 * compares most booking and scheduling fields, GetHashCode hashes three of them, and
 * TaskDescription formats a display label. CompareTo returns null when Equals holds; otherwise it
 * returns a dictionary built by passing field pairs to DiffHelper. Inside this namespace the name
 * Task refers to this class rather than System.Threading.Tasks.Task.
 */
using VelnoRio.Mobile.SupplierApp.Misc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoRio.Mobile.SupplierApp
{
    public class Task : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public DateTime AssignedDate { get; set; }

        public DateTime? ConsumptionDate { get; set; }

        /// <summary>
        /// The index is not unique, so one event can carry many tasks.
        /// </summary>
        [SQLite.Indexed("IX_Task_EventId", 0)]
        public int EventId { get; set; }

        public string BookingNumber { get; set; }

        public DateTime? CompleteBefore { get; set; }

        public decimal? EstimatedMinutes { get; set; }

        public bool IsReadMetersSelected { get; set; }

        public string NextPeriodStatus { get; set; }

        public decimal NumberOfUnits { get; set; }

        public long? PendingSynchonizationTimestamp { get; set; }

        public string PreviousPeriodStatus { get; set; }

        public Guid PropertyId { get; set; }

        public DateTime? StartAfter { get; set; }

        public string TaskName { get; set; }

        public TaskStatus TaskStatus { get; set; }

        public DateTime? TaskStatusDateTime { get; set; }

        public int TaskTypeId { get; set; }

        public long Timestamp { get; set; }

        public int TaskId { get; set; }

        public int BookingLength { get; set; }

        public int BookingPersons { get; set; }

        public DateTime? NextArrivalDate { get; set; }

        public string EventTaskType { get; set; }

        public string Description { get; set; }

        public bool ReadyForService { get; set; }

        /// <summary>
        /// PropertyId, AssignedDate and TaskName are all checked by Equals, so equal tasks always
        /// hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (PropertyId, AssignedDate, TaskName).GetHashCode();
        }

        public Task()
        {
        }

        /// <summary>
        /// Copies every source field except LocalId and PendingSynchonizationTimestamp, which keep
        /// their defaults.
        /// </summary>
        public Task(PropertyEventTaskInformation propertyEventTask)
        {
            EventId = propertyEventTask.EventId;
            // The source AssignedDate must not be null, since Value on an empty nullable throws
            // InvalidOperationException.
            AssignedDate = propertyEventTask.AssignedDate.Value;
            ConsumptionDate = propertyEventTask.ConsumptionDate;
            BookingNumber = propertyEventTask.BookingNumber;
            CompleteBefore = propertyEventTask.CompleteBefore;
            EstimatedMinutes = propertyEventTask.EstimatedMinutes;
            NextPeriodStatus = propertyEventTask.NextPeriodStatus;
            NumberOfUnits = propertyEventTask.NumberOfUnits;
            PreviousPeriodStatus = propertyEventTask.PreviousPeriodStatus;
            PropertyId = propertyEventTask.PropertyId;
            StartAfter = propertyEventTask.StartAfter;
            TaskName = propertyEventTask.TaskName;
            TaskStatus = propertyEventTask.TaskStatus;
            TaskStatusDateTime = propertyEventTask.TaskStatusDateTime;
            TaskTypeId = propertyEventTask.TaskTypeId;
            Timestamp = propertyEventTask.Timestamp;
            IsReadMetersSelected = propertyEventTask.IsReadMetersSelected;
            // A missing TaskId is stored as 0.
            TaskId = propertyEventTask.TaskId.GetValueOrDefault();
            BookingLength = propertyEventTask.BookingLength;
            BookingPersons = propertyEventTask.BookingPersons;
            NextArrivalDate = propertyEventTask.NextArrivalDate;
            EventTaskType = propertyEventTask.EventTaskType;
            Description = propertyEventTask.Description;
            ReadyForService = propertyEventTask.ReadyForService;
        }

        /// <summary>
        /// A null or non-Task argument falls back to object equality, which compares references.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Task t))
            {
                return base.Equals(obj);
            }

            // LocalId, EventId, TaskId, Timestamp, TaskStatusDateTime, IsReadMetersSelected,
            // EventTaskType and PendingSynchonizationTimestamp are not compared, so tasks that
            // differ only in those fields are equal.
            if (AssignedDate == t.AssignedDate
                && ConsumptionDate == t.ConsumptionDate
                && BookingNumber == t.BookingNumber
                && CompleteBefore == t.CompleteBefore
                && EstimatedMinutes == t.EstimatedMinutes
                && NextPeriodStatus == t.NextPeriodStatus
                && NumberOfUnits == t.NumberOfUnits
                && PreviousPeriodStatus == t.PreviousPeriodStatus
                && PropertyId == t.PropertyId
                && StartAfter == t.StartAfter
                && TaskName == t.TaskName
                && TaskStatus == t.TaskStatus
                && BookingPersons == t.BookingPersons
                && BookingLength == t.BookingLength
                && NextArrivalDate == t.NextArrivalDate
                && TaskTypeId == t.TaskTypeId
                && Description == t.Description
                && ReadyForService == t.ReadyForService
                )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calculates the short description of the task, which can be displayed in a UI
        /// </summary>
        public string TaskDescription
        {
            get
            {
                // Task types with multiple units needs an extra description
                int[] tasksWithUnits = { 3, 6 };
                // For TaskTypeId 3 or 6 the label starts with a count; every other type returns
                // TaskName alone.
                if (tasksWithUnits.Contains(TaskTypeId))
                {
                    // This is a case-sensitive exact match. For these two types EventTaskType must
                    // not be null, or the Equals call throws NullReferenceException.
                    if (EventTaskType.Equals("AdhocEvent"))
                    {
                        // Ad hoc events show "*" in place of the unit count.
                        return $"* x {TaskName}";
                    }
                    else
                    {
                        // The "0.##" format keeps at most two decimals and drops trailing zeros:
                        // NumberOfUnits 2.50 gives "2.5 x " plus TaskName, and 1.234 gives "1.23 x
                        // ".
                        return $"{NumberOfUnits:0.##} x {TaskName}";
                    }
                }
                else 
                {
                    return TaskName;
                }
            }
        }

        /// <summary>
        /// This is not an ordering comparison. A null result means the argument is not a Task or
        /// Equals holds, so a change only in EventId, TaskId, IsReadMetersSelected or EventTaskType
        /// yields null even though those fields are diffed below.
        /// </summary>
        public Dictionary<string, string> CompareTo(object obj)
        {
            if (!(obj is Task t) || this.Equals(t))
            {
                return null;
            }

            // Twenty-two fields go to DiffHelper.Compare, each with its property name as the key
            // and the shared dictionary d. TaskStatusDateTime, Timestamp, LocalId and
            // PendingSynchonizationTimestamp are not among them.
            Dictionary<string, string> d = new Dictionary<string, string>();
            DiffHelper.Compare(EventId, t.EventId, "EventId", d);
            DiffHelper.Compare(AssignedDate, t.AssignedDate, "AssignedDate", d);
            DiffHelper.Compare(ConsumptionDate, t.ConsumptionDate, "ConsumptionDate", d);
            DiffHelper.Compare(BookingNumber, t.BookingNumber, "BookingNumber", d);
            DiffHelper.Compare(CompleteBefore, t.CompleteBefore, "CompleteBefore", d);
            DiffHelper.Compare(EstimatedMinutes, t.EstimatedMinutes, "EstimatedMinutes", d);
            DiffHelper.Compare(NextPeriodStatus, t.NextPeriodStatus, "NextPeriodStatus", d);
            DiffHelper.Compare(NumberOfUnits, t.NumberOfUnits, "NumberOfUnits", d);
            DiffHelper.Compare(PreviousPeriodStatus, t.PreviousPeriodStatus, "PreviousPeriodStatus", d);
            DiffHelper.Compare(PropertyId, t.PropertyId, "PropertyId", d);
            DiffHelper.Compare(StartAfter, t.StartAfter, "StartAfter", d);
            DiffHelper.Compare(TaskName, t.TaskName, "TaskName", d);
            DiffHelper.Compare(TaskStatus, t.TaskStatus, "TaskStatus", d);
            DiffHelper.Compare(TaskTypeId, t.TaskTypeId, "TaskTypeId", d);
            DiffHelper.Compare(IsReadMetersSelected, t.IsReadMetersSelected, "IsReadMetersSelected", d);
            DiffHelper.Compare(TaskId, t.TaskId, "TaskId", d);
            DiffHelper.Compare(BookingLength, t.BookingLength, "BookingLength", d);
            DiffHelper.Compare(BookingPersons, t.BookingPersons, "BookingPersons", d);
            DiffHelper.Compare(NextArrivalDate, t.NextArrivalDate, "NextArrivalDate", d);
            DiffHelper.Compare(EventTaskType, t.EventTaskType, "EventTaskType", d);
            DiffHelper.Compare(Description, t.Description, "Description", d);
            DiffHelper.Compare(ReadyForService, t.ReadyForService, "ReadyForService", d);

            return d;
        }
    }
}
