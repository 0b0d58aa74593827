/*
 * Exposes a settable Visible flag for a network activity indicator.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface INetworkActivityIndicator
    {
        bool Visible { get; set; }
    }
}
