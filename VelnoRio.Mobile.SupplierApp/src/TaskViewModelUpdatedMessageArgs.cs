/*
 * Message payload holding the task details view model that was replaced and the one that replaces
 * it. Both are set in the constructor and are read-only from outside.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class TaskViewModelUpdatedMessageArgs
    {
        public TaskViewModelUpdatedMessageArgs(TaskDetailsViewModel previousTaskViewModel, TaskDetailsViewModel newTaskViewModel)
        {
            this.NewTaskViewModel = newTaskViewModel;
            this.PreviousTaskViewModel = previousTaskViewModel;
        }

        public TaskDetailsViewModel NewTaskViewModel { get; private set; }

        public TaskDetailsViewModel PreviousTaskViewModel { get; private set; }
    }
}
