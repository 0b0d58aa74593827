/*
 * Property event kinds with explicit values 1 and 2, so the default value 0 has no name.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public enum PropertyEventType
    {
        BookingArrival = 1,
        BookingDeparture = 2
    }
}
