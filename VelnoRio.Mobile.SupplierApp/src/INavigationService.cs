/*
 * Starts navigation towards a latitude and longitude pair.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface INavigationService
    {
        void NavigateTo(double latitude, double longitude);
    }
}
