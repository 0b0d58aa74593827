/*
 * Declares a Xamarin.Forms ViewCell whose content comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp.Pages.TaskList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskListGroupHeaderViewCell : ViewCell
	{
		public TaskListGroupHeaderViewCell()
		{
			// Loads the XAML-defined content into this cell.
			InitializeComponent();
		}
	}
}
