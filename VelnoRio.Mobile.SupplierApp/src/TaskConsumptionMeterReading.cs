/*
 * SQLite row storing a reading, which may be null, for one consumption and one task, both linked
 * by local id, with ConsumptionId kept alongside.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskConsumptionMeterReading : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey]
        [SQLite.AutoIncrement]
        public int LocalId { get; set; }

        /// <summary>
        /// One unique index over ConsumptionLocalId then TaskLocalId allows a single reading per
        /// consumption and task pair.
        /// </summary>
        [SQLite.Indexed(Name = "IX_TaskConsumptionMeterReading_ConsumptionLocalId_TaskLocalId", Order = 0, Unique = true)]
        public int ConsumptionLocalId { get; set; }
        
        [SQLite.Indexed(Name = "IX_TaskConsumptionMeterReading_ConsumptionLocalId_TaskLocalId", Order = 1, Unique = true)]
        public int TaskLocalId { get; set; }

        public Guid ConsumptionId { get; set; }

        public decimal? Reading { get; set; }

        public TaskConsumptionMeterReading()
        {
        }
    }
}
