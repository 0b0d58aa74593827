/*
 * Bundles raw image bytes, set by the constructor, with an Id, an ImageUrl and an EventNoteRequest
 * number.
 */
namespace VelnoRio.Mobile.SupplierApp.Services
{
    class EventNoteImageUpdate
    {
        public EventNoteImageUpdate(byte[] imageData)
        {
            ImageData = imageData;
        }

        public int Id { get; set; }

        public int EventNoteRequest { get; set; }
        public string ImageUrl { get; set; }
        public byte[] ImageData { get; set; }
    }
}
