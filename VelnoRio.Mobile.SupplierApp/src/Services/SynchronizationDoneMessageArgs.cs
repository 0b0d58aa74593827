/*
 * Collects what one synchronization run produced in eight lists that start empty, and derives from
 * them whether anything changed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class SynchronizationDoneMessageArgs
    {
        /// <summary>
        /// AnyChanges checks every list. A settable task list assigned null makes this throw.
        /// </summary>
        public bool AnyChanges => new ICollection[] { NewProperties, NewTasks, UnassignedTasks, UpdatedProperties, UpdatedTasks, UpdatedConsumptions, NewConsumptions, ChangeSets }.Any(c => c.Count > 0);

        /// <summary>
        /// Private setters keep the property, consumption and history lists as their starting
        /// instances, so callers add to them and they stay non-null.
        /// </summary>
        public List<Property> NewProperties { get; private set; } = new List<Property>();

        public List<Task> NewTasks { get; set; } = new List<Task>();

        public List<Task> UnassignedTasks { get; set; } = new List<Task>();

        public List<Property> UpdatedProperties { get; private set; } = new List<Property>();

        public List<Task> UpdatedTasks { get; set; } = new List<Task>();

        public List<Consumption> UpdatedConsumptions { get; private set; } = new List<Consumption>();

        public List<Consumption> NewConsumptions { get; private set; } = new List<Consumption>();

        /// <summary>
        /// History entries count toward AnyChanges too, so a run recording only change sets still
        /// reports changes.
        /// </summary>
        public List<SynchronizationHistory> ChangeSets { get; private set; } = new List<SynchronizationHistory>();


    }
}
