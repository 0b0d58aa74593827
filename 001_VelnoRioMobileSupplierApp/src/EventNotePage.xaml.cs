using VelnoRio.Model.NoteData;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
	[XamlFilePath("Pages/EventNote/EventNotePage.xaml")]
	public partial class EventNotePage : ContentPage
	{
		public EventNotePage()
		{
			// Loads this page's layout from its XAML markup at run time.
			InitializeComponent();
		}
	}
}
