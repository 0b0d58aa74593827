/*
 * Describes a result that carries a settable sequence of event note results.
 */
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IEventNoteServiceResult
    {
        IEnumerable<EventNoteResult> EventNotes { get; set; }
    }

}
