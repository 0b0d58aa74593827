/*
 * SQLite row holding a long Timestamp under an int key that is not auto-increment.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class TimestampContainer
    {
        [SQLite.PrimaryKey]
        public int PseudoKey { get; set; }

        public long Timestamp { get; set; }
    }
}
