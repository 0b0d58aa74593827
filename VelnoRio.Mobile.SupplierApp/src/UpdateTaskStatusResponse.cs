/*
 * Result of one status update: event id, success flag and timestamp.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class UpdateTaskStatusResponse
    {
        public int EventId { get; set; }
        public bool Succeeded { get; set; }
        public long Timestamp { get; set; }
    }
}
