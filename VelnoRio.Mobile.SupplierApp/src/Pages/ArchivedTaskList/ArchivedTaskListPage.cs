/*
 * Xamarin.Forms page whose constructor only loads its XAML-defined layout.
 */
namespace VelnoRio.Mobile.SupplierApp.Pages.ArchivedTaskList
{
	using Xamarin.Forms;
	
	
	public partial class ArchivedTaskListPage : ContentPage
	{
		public ArchivedTaskListPage()
		{
			this.InitializeComponent();
		}
	}
}
