/*
 * Groups archived-list rows under one date: the rows fill an observable collection, so bound lists
 * see added or removed rows. Setting Date to a different value raises a property-changed event for
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Point = Xamarin.Forms.Point;

namespace VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList
{
    public class ArchivedTaskListGroupModel : ObservableCollection<object>
    {
        DateTime date;

        public ArchivedTaskListGroupModel(DateTime date, IList<object> rows) : base(rows)
        {
            Date = date;
        }

        public DateTime Date
        {
            get { return date; }
            set
            {
                // The comparison keeps unchanged assignments from raising the event. In the
                // constructor, a default DateTime equals the field's default, so nothing is
                // raised.
                if (date != value)
                {
                    date = value;

                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(Date)));
                }
            }
        }
    }
}
