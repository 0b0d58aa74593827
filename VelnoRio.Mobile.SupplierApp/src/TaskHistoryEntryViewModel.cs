/*
 * Wraps one SynchronizationHistory record for display. It passes most fields straight through and
 * derives two strings from the record. Title turns the record's Description into a localized
 * sentence by normalizing it into a lookup key and choosing a resource format, falling back to the
 * raw description. Changes flattens the change log into one line per entry.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TaskHistoryEntryViewModel : BaseViewModel
    {
        private SynchronizationHistory _history;

        public TaskHistoryEntryViewModel(SynchronizationHistory history)
        {
            this._history = history;
        }

        public string Title => this.MatchAgainstResources();

        public string Property => this._history.PropertyRef;

        public string TaskId => this._history.ObjectId;

        public string TaskDescription => this._history.TaskDescription;

        public DateTime TimeStamp => this._history.TimeStamp;

        public string Changes => FormatChangeLog(this._history.ChangeLog);

        /// <summary>
        /// Builds one "key: value" line per dictionary entry, in the dictionary's enumeration
        /// order, joined with the platform newline. For example, entries Status=Done and Notes=x
        /// give two lines. A null log yields an empty string, and Trim strips whitespace from both
        /// ends of the whole result.
        /// </summary>
        private static string FormatChangeLog(Dictionary<string, string> changelog)
        {
            if (changelog == null)
            {
                return string.Empty;
            }

            return string.Join(Environment.NewLine, changelog.Select(kvp => $"{kvp.Key}: {kvp.Value}")).Trim();
        }

        private string MatchAgainstResources()
        {
            //need to convert the description from the history table
            // to a localized version.  If the string is not found.
            // Then it just returns the raw entry.
            string key = this._history?.Description?.ToUpperInvariant().Replace(' ', '_');
            string taskDescription = this.TaskDescription;

            // The property fragment is formatted only when a property reference exists, so a task
            // with no property gets an empty fragment in its title.
            string propertyString = string.Empty;

            if (!string.IsNullOrEmpty(this.Property))
            {
                propertyString += string.Format(Resources.TaskHistoryPropertyString, this.Property);
            }

            // A description of "Assigned task" becomes the key "ASSIGNED_TASK". Matching is exact
            // on the normalized key, so any other wording, or a null description, falls through to
            // the raw text. UPDATED_PROPERTY passes the bare property reference rather than the
            // formatted fragment.
            switch (key)
            {
                case "UPDATED_PROPERTY":
                    return string.Format(Resources.TaskHistoryUpdatedProperty, this.Property);
                case "UPDATED_TASK":
                    return string.Format(Resources.TaskHistoryUpdatedTask, taskDescription, propertyString);
                case "ASSIGNED_TASK":
                    return string.Format(Resources.TaskHistoryAssignedTask, taskDescription, propertyString);
                case "UNASSIGNED_TASK":
                    return string.Format(Resources.TaskHistoryUnassignedTask, taskDescription, propertyString);
            }

            return this._history?.Description;
        }
    }
}
