/*
 * Image record linked to an event note by EventNoteId, with its URL.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class EventNoteImageResult
    {
        public int Id { get; set; }
        public int EventNoteId { get; set; }
        public string ImageUrl { get; set; }
    }
}
