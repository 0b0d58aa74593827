/*
 * Header cell code-behind, with its XAML compiled at build time like the entry cell.
 */
namespace VelnoRio.Mobile.SupplierApp.Pages.TaskHistory
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskHistoryGroupHeaderViewCell : ViewCell
	{
		public TaskHistoryGroupHeaderViewCell()
		{
			// Creates the header's child views, so it must run first in the constructor.
			this.InitializeComponent();
		}
	}
}
