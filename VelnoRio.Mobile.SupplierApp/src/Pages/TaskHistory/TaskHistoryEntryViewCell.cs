/*
 * List cell code-behind; XamlCompilation compiles its XAML at build time.
 */
namespace VelnoRio.Mobile.SupplierApp.Pages.TaskHistory
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskHistoryEntryViewCell : ViewCell
	{
		public TaskHistoryEntryViewCell()
		{
			// Builds the cell's views from XAML; without this call the cell stays empty.
			this.InitializeComponent();
		}
	}
}
