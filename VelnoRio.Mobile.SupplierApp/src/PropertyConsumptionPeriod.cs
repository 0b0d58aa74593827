/*
 * StartDate with an optional EndDate, which may be null.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyConsumptionPeriod
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
