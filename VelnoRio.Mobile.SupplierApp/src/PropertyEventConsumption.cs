/*
 * Consumption item per property, with type and unit names. It holds two lists of periods: plain
 * ones and ones carrying language texts for meters.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventConsumption
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string TypeDescription { get; set; }
        public string UnitName { get; set; }
        public string UnitAbbreviation { get; set; }
        public List<PropertyConsumptionPeriod> PropertyConsumptionPeriods { get; set; }
        public List<PropertyConsumptionPeriodMeter> PropertyConsumptionPeriodMeters { get; set; }
    }
}
