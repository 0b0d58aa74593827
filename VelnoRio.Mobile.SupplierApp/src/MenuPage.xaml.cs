/*
 * Backs a XAML-defined page whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuPage
	{
		public MenuPage()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
