/*
 * Holds one meter reading for a consumption; the reading value may be null.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp.Contracts
{
    public class TaskConsumptionMeterReading
    {
        public Guid ConsumptionId { get; set; }
        public decimal? Reading { get; set; }
        public DateTime ReadingDate { get; set; }
    }
}
