/*
 * SQLite row for one step of a task, linked by TaskLocalId and ordered by SortOrder. Equality and
 * hashing use only Name, SortOrder and TaskStepTypeId.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskStep : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        /// <summary>
        /// The index over TaskLocalId then SortOrder is not unique, so several steps may share a
        /// position.
        /// </summary>
        [SQLite.Indexed("IX_TaskStep_TaskLocalId_SortOrder", 0)]
        public int TaskLocalId { get; set; }

        public bool Done { get; set; }

        public string Name { get; set; }

        [SQLite.Indexed("IX_TaskStep_TaskLocalId_SortOrder", 1)]
        public int SortOrder { get; set; }

        public int TaskStepTypeId { get; set; }

        /// <summary>
        /// Hashes the fields Equals compares, so equal steps hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name, SortOrder, TaskStepTypeId).GetHashCode();
        }

        public TaskStep()
        {
        }

        /// <summary>
        /// Done keeps its default of false, and the caller supplies the owning task's LocalId.
        /// </summary>
        public TaskStep(PropertyEventTaskStepInformation propertyEventTaskStep, int taskLocalId)
        {
            Name = propertyEventTaskStep.Name;
            SortOrder = propertyEventTaskStep.SortOrder;
            TaskLocalId = taskLocalId;
            TaskStepTypeId = propertyEventTaskStep.TaskStepTypeId;
        }

        /// <summary>
        /// Arguments that are not a TaskStep, null included, fall back to reference equality. Done
        /// and TaskLocalId are ignored, so identical steps of two different tasks are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is TaskStep))
            {
                return base.Equals(obj);
            }

            return (Name == ((TaskStep)obj).Name
                && SortOrder == ((TaskStep)obj).SortOrder
                && TaskStepTypeId == ((TaskStep)obj).TaskStepTypeId);
        }
    }
}
