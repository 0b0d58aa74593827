/*
 * Describes a map location: address, label, latitude and longitude, and a Selected command.
 */
using System.Windows.Input;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IMapLocationViewModel
    {
        string Address { get; }
        string Label { get; }
        double Latitude { get; }
        double Longitude { get; }
        ICommand Selected { get; }
    }
}
