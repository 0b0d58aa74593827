/*
 * Response holding property events, unassigned event ids, event notes and a timestamp; it is
 * exposed through two result interfaces.
 */
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class GetPropertyEventInformationForUserResponse : IEventNoteServiceResult, IPropertyEventInformationResult
    {
        public IEnumerable<PropertyEventInformation> PropertyEvents { get; set; }
        public long Timestamp { get; set; }
        public IEnumerable<int> UnassignedEvents { get; set; }
        public IEnumerable<EventNoteResult> EventNotes { get; set; }
    }
}
