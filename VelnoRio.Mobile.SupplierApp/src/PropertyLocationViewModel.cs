/*
 * Adapts one PropertyViewModel to a map location. Address, label and coordinates are read live
 * from the property, the navigation service passed in is not kept, and Selected is null.
 */
using System.Windows.Input;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyLocationViewModel : IMapLocationViewModel
    {
        private PropertyViewModel _property;
        public PropertyLocationViewModel(
            INavigationService navigationService,
            PropertyViewModel property)
        {
            this._property = property;
        }

        public string Address => this._property.Address1Full;
        public string Label => this._property.HouseRefNo;
        /// <summary>
        /// Value throws InvalidOperationException when the property has no latitude; the same
        /// applies to Longitude.
        /// </summary>
        public double Latitude => this._property.Latitude.Value;
        public double Longitude => this._property.Longitude.Value;
        public ICommand Selected => null;
    }   
}
