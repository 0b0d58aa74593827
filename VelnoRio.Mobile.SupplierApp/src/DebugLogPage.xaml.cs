/*
 * Code-behind for a Xamarin.Forms page built from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebugLogPage : ContentPage
	{
		public DebugLogPage()
		{
			InitializeComponent();
		}
	}
}
