/*
 * Request to change one event's task status, with an optional status time, timestamp and meter
 * readings.
 */
using VelnoRio.Mobile.SupplierApp.Contracts;
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class UpdateTaskStatusRequest
    {
        /// <summary>
        /// The internal setter lets only this assembly assign EventId.
        /// </summary>
        public int EventId { get; internal set; }
        public TaskStatus TaskStatus { get; set; }
        public DateTime? TaskStatusDateTime { get; set; }
        public long Timestamp { get; set; }
        public List<Contracts.TaskConsumptionMeterReading> MeterReadings { get; set; }
    }
}
