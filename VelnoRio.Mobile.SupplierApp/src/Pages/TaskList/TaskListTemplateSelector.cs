using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Pages.TaskList
{
    /// <summary>
    /// Property rows get the property cell, with the list's page model as its BaseContext; task
    /// rows get the task cell.
    /// </summary>
    public class TaskListTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate taskTemplate = new DataTemplate(typeof(TaskListTaskViewCell));
        private DataTemplate propertyTemplate;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!(item is PropertyViewModel))
                return taskTemplate;
            return propertyTemplate ?? (propertyTemplate = new DataTemplate(() =>
            {
                var cell = new TaskListPropertyViewCell();
                cell.SetBinding(TaskListPropertyViewCell.BaseContextProperty, new Binding(nameof(BindableObject.BindingContext), source: container));
                return cell;
            }));
        }
    }
}
