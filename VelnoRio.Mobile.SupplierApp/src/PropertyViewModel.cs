/*
 * Wraps a Property for display. It builds address, size, policy and key box texts from the model
 * fields, skipping empty parts, and offers commands that accept or reject all open tasks of this
 * property. Both commands pass the bound grouped list to HandleTasks. HandleTasks selects the rows
 * belonging to this view model whose status is neither Done nor InProgress. It then changes them
 * through the task list page one at a time. Rejecting asks for confirmation first; accepting does
 * not.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using VelnoRio.Mobile.SupplierApp.Pages.SharedViewModels;
    using VelnoRio.Mobile.SupplierApp.Pages.TaskList;

    using Xamarin.Forms;

    public class PropertyViewModel : BaseViewModel
    {
        private Property _property;

        private ITaskListPageModel _taskListPage;

        public PropertyViewModel(Property property, ITaskListPageModel taskListPage)
        {
            this._property = property;
            this._taskListPage = taskListPage;
        }

        public string SizeString
        {
            get
            {
                // Empty parts are dropped, giving e.g. "4 pers. / 85 m²", or "4 pers." without an
                // area.
                return JoinWithNull(" / ",
                    string.IsNullOrEmpty(this._property.PropertyPeopleCount) ? null : $"{this._property.PropertyPeopleCount} pers.",
                    string.IsNullOrEmpty(this._property.PropertyAreaString) ? null : $"{this._property.PropertyAreaString} m²");
            }
        }

        public string AllowsString
        {
            get
            {
                // Example: a pet policy with no smoking policy gives just the pet policy text;
                // with neither, the result is "".
                return JoinWithNull(" / ", this._property.PropertyPetPolicy, this._property.PropertySmokingPolicy);
            }
        }

        public string Address1 => this._property.Address1;

        /// <summary>
        /// Example: Address1 "Main St", no HomeNo and StreetNo "5" gives "Main St 5"; a HomeNo of
        /// 12 gives "Main St 12 5". The null-conditional reads give "" for a null property, whereas
        /// the other members dereference it directly.
        /// </summary>
        public string Address1Full => ($"{this._property?.Address1} {this._property?.HomeNo}".TrimEnd() + $" {this._property?.StreetNo}").Trim();

        /// <summary>
        /// The ", " is added even when zip code and city are empty.
        /// </summary>
        public string Address1ZipAndCity => this.Address1Full + $", {this._property.ZipCode} {this._property.City}";

        public string Address2 => this._property.Address2;

        public string Area => this._property.Area;

        public string City => this._property.City;

        private string _fullAddress;

        public string FullAddress
        {
            get
            {
                // Built on first read and then cached. Empty address lines are dropped, but the
                // zip and city line always keeps at least a space, so it is never dropped.
                // Example: "Main St 5", then "1234 Town, North", with Address2 left out when it is
                // empty.
                return this._fullAddress ?? (this._fullAddress = string.Join(Environment.NewLine, new List<string>(new[]
                                                                                                                       {
                                                                                                                           this.Address1Full,
                                                                                                                           this._property.Address2,
                                                                                                                           $"{this._property.ZipCode} {this._property.City}" + (string.IsNullOrEmpty(this._property.Area) ? "" : $", {this._property.Area}")
                                                                                                                       }.Where(s => !string.IsNullOrEmpty(s)))));
            }
        }

        public int? HomeNo => this._property.HomeNo;

        /// <summary>
        /// An empty Area leaves a trailing ", ".
        /// </summary>
        public string HouseRefAndArea => $"{this._property.HouseRefNo}, {this._property.Area}";

        public string HouseRefNo => this._property.HouseRefNo;

        public Guid Id => this._property.PropertyId;

        public double? Latitude => this._property.Latitude;

        public double? Longitude => this._property.Longitude;

        public string PropertyPictureUrl => DevelopmentHelper.ToProductionPath(this._property.PropertyPictureUrl);

        public string StreetNo => this._property.StreetNo;

        public string Subregion => this._property.Subregion;

        public string ZipCode => this._property.ZipCode;

        public string KeyBoxCode => this.KeyBoxCodeWithText();

        public bool KeyBoxCodeVisible => !string.IsNullOrEmpty(this._property.KeyBoxCode);

        /// <summary>
        /// Returns "" when there is no code, which matches KeyBoxCodeVisible being false.
        /// </summary>
        private string KeyBoxCodeWithText()
        {
            if (string.IsNullOrEmpty(this._property.KeyBoxCode))
                return string.Empty;

            return $"{Resources.Keybox} {this._property.KeyBoxCode}";
        }

        private Command acceptAllTasksCommand;

        /// <summary>Gets the accept all tasks command.</summary>
        ///
        /// <value>The accept all tasks command.</value>
        public Command AcceptAllTasksCommand => this.acceptAllTasksCommand ?? (this.acceptAllTasksCommand = new Command<IEnumerable>(
                                                    o =>
                                                    {
                                                        this.HandleTasks(o, this._taskListPage.AcceptTask);
                                                    }));

        private Command rejectAllTasksCommand;

        /// <summary>Gets the reject all tasks command.</summary>
        ///
        /// <value>The reject all tasks command.</value>
        public Command RejectAllTasksCommand => this.rejectAllTasksCommand ?? (this.rejectAllTasksCommand = new Command<IEnumerable>(
                                                    async o =>
                                                    {
                                                        if (await this._taskListPage.ShowDialog(
                                                                Resources.RejectTasksDialogTitle,
                                                                string.Format(Resources.RejectTasksPropertyDialogMessage, this.HouseRefAndArea)))
                                                        {
                                                            // Runs only when the user confirms the dialog, whose
                                                            // message names this property by house reference and
                                                            // area.
                                                            this.HandleTasks(o, this._taskListPage.RejectTask);
                                                        }
                                                    }));

        /// <summary>
        /// Task in the delegate type is the app's task model, which is why the returned task type
        /// is spelled out in full. The method is async void, so the commands return before the
        /// status changes finish.
        /// </summary>
        private async void HandleTasks(IEnumerable o, Func<Task, System.Threading.Tasks.Task<bool>> changeStatus)
        {
            TaskStatus[] finishingTasks = new[] { TaskStatus.Done, TaskStatus.InProgress };
            // Only TaskListGroupModel elements are flattened, and other elements are ignored. Rows
            // match by reference to this view model, and tasks already Done or InProgress are left
            // alone.
            IEnumerable<TaskViewModel> tasks = from t in
                                                   o.OfType<TaskListGroupModel>().SelectMany(
                                                       g => g)
                                                   .OfType<TaskViewModel>()
                                               where t.PropertyViewModel == this && !
                                                   finishingTasks.Contains(
                                                       t.TaskStatus)
                                               select t;
            // The query is evaluated lazily as the loop runs. Each status change is awaited before
            // the next one starts.
            foreach (TaskViewModel t in tasks)
            {
                await changeStatus(t.Task);
            }
        }

        /// <summary>
        /// Null or empty parts are dropped before joining. If every part is empty the result is "",
        /// with no stray separators.
        /// </summary>
        private static string JoinWithNull(string separator, params string[] strings)
        {
            var list = new List<string>();

            foreach (var s in strings)
            {
                if (!string.IsNullOrEmpty(s))
                    list.Add(s);
            }

            return string.Join(separator, list);
        }
    }
}
