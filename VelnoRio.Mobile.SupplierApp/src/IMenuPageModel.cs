/*
 * A menu model that holds an observable collection of item models and exposes a MenuItemSelected
 * event.
 */
using System;
using System.Collections.ObjectModel;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IMenuPageModel
    {
        event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected;
        ObservableCollection<IMenuPageItemModel> Pages { get; set; }
    }
}
