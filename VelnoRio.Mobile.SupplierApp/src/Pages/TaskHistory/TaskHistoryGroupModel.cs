/*
 * Holds task-history rows for one date in a plain list. Neither changes to the rows nor changes to
 * Date raise change notifications.
 */
using System;
using System.Collections.Generic;


namespace VelnoRio.Mobile.SupplierApp.Pages.TaskHistory
{
    public class TaskHistoryGroupModel : List<BaseViewModel>
    {
        DateTime date;

        public TaskHistoryGroupModel(DateTime date, IEnumerable<BaseViewModel> rows) : base(rows)
        {
            Date = date;
        }

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                }
            }
        }
    }
}
