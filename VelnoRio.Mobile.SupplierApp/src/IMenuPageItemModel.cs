/*
 * A menu item with a settable title and image resource name that raises property-change
 * notifications.
 */
using System.ComponentModel;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IMenuPageItemModel : INotifyPropertyChanged
    {
        string Title { get; set; }
        string ImageResourceName { get; set; }
    }
}
