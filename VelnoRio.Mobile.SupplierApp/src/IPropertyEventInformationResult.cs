/*
 * A result that holds integer ids of unassigned events alongside property event information
 * records.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IPropertyEventInformationResult
    {
        IEnumerable<Int32> UnassignedEvents { get; set; }
        IEnumerable<PropertyEventInformation> PropertyEvents { get; set; }
    }
}
