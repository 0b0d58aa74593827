/*
 * Code-behind for a Xamarin.Forms list cell; its layout comes from build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp.Pages.TaskList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskListTaskViewCell : ViewCell
    {
        public TaskListTaskViewCell()
        {
            // Builds the cell's views from the XAML, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
