/*
 * Links a booking and a service to a property event type.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskAssignment
    {
        public Guid BookingId { get; set; }
        public Guid ServiceId { get; set; }
        public PropertyEventType EventType { get; set; }
    }
}
