/*
 * Wraps one TaskStep as a checklist row and saves its Done flag whenever that flag changes. Done
 * reads true if either the whole task or the step itself is done. Setting Done changes only the
 * step's own flag and raises PropertyChanged. The handler attached in the constructor reacts to
 * that notification by sending the step to the data access manager.
 */
using System.Threading;
using VelnoRio.Mobile.SupplierApp.Services;

using TaskStatus = VelnoRio.Mobile.SupplierApp.TaskStatus;

namespace VelnoRio.Mobile.SupplierApp
{
    public class CheckboxTaskStepViewModel : TaskStepViewModel
    {
        private TaskStep _taskStep;

        private TaskDetailsViewModel _task;

        public CheckboxTaskStepViewModel(TaskDetailsViewModel task, TaskStep taskStep, DataAccessManager dataAccessManager)
        {
            // Task is assigned through its property, so a Task change is raised; the save handler
            // below reacts only to Done, so construction saves nothing.
            this.Task = task;
            this._taskStep = taskStep;
            // The save runs inside the event handler, so the setter that raised the change returns
            // before the update finishes.
            this.PropertyChanged += async (sender, e) =>
                {
                    if (e.PropertyName == nameof(this.Done))
                    {
                        await dataAccessManager.UpdateTaskStepAsync(this._taskStep, CancellationToken.None);
                    }
                };
        }

        public override bool Done
        {
            get
            {
                // The setter compares against the step's own flag, not this getter. For a task
                // with status Done, setting Done to false stores false on the step and raises a
                // change, yet the getter still returns true.
                return this._task.TaskStatus == TaskStatus.Done || this._taskStep.Done;
            }
            set
            {
                if (this._taskStep.Done != value)
                {
                    this._taskStep.Done = value;
                    this.RaisePropertyChanged(nameof(this.Done));
                }
            }
        }

        public override string Name => this._taskStep.Name;

        public int SortOrder => this._taskStep.SortOrder;     

        public TaskDetailsViewModel Task
        {
            get
            {
                return this._task;
            }
            set
            {
                if (this._task != value)
                {
                    this._task = value;
                    this.RaisePropertyChanged(nameof(this.Task));
                }
            }
        }
    }
}
