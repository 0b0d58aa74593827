/*
 * Task data for one event on a property. It includes booking figures, time limits, status with its
 * time, selected steps, meter readings and a Timestamp.
 */
using VelnoRio.Mobile.SupplierApp.Contracts;
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventTaskInformation
    {
        public int EventId { get; set; }
        public DateTime? AssignedDate { get; set; }
        public DateTime? ConsumptionDate { get; set; }
        public string BookingNumber { get; set; }
        public DateTime? CompleteBefore { get; set; }
        public decimal? EstimatedMinutes { get; set; }
        public bool IsReadMetersSelected { get; set; }
        public string NextPeriodStatus { get; set; }
        public decimal NumberOfUnits { get; set; }
        public string PreviousPeriodStatus { get; set; }
        public Guid PropertyId { get; set; }
        public DateTime? StartAfter { get; set; }
        /// <summary>
        /// TaskId is nullable, while EventId is always set.
        /// </summary>
        public int? TaskId { get; set; }
        public string TaskName { get; set; }
        public TaskStatus TaskStatus { get; set; }
        public DateTime? TaskStatusDateTime { get; set; }
        public int TaskTypeId { get; set; }
        /// <summary>
        /// The same Timestamp field appears in update requests and responses.
        /// </summary>
        public long Timestamp { get; set; }
        public IEnumerable<PropertyEventTaskStepInformation> TaskSteps { get; set; }
        public IEnumerable<TaskConsumptionMeterReading> MeterReadings { get; set; }
        public int BookingLength { get; set; }
        public int BookingPersons { get; set; }
        public DateTime? NextArrivalDate { get; set; }
        public string EventTaskType { get; set; }
        public string Description { get; set; }
        public bool ReadyForService { get; set; }
    }
}
