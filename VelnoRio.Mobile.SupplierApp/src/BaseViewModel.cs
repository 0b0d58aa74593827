/*
 * Base for view models that raise INotifyPropertyChanged when a property changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelnoRio.Mobile.SupplierApp
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
