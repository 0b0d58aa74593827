/*
 * Event note record with title, description, creation date, event id and attached images.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class EventNoteResult
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public int EventId { get; set; }
        public List<EventNoteImageResult> Images { get; set; }
    }
}
